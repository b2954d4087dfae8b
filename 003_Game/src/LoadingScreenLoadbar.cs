/*
 * Animates the attached sprite's fill endlessly, going from empty to full every two seconds.
 */
using UnityEngine;

public class LoadingScreenLoadbar : MonoBehaviour {

	private UI2DSprite spr;

	void Start () {
        spr = GetComponent<UI2DSprite>();
        spr.fillAmount = 0;
	
	}

	// Update is called once per frame
	void Update () {

        if (spr)
        {
            spr.fillAmount += 0.5f * Time.deltaTime;

            // Subtracting keeps the overshoot, so 1.02 wraps to 0.02.
            if (spr.fillAmount >= 1)
                spr.fillAmount -= 1;
        }
	
	}
}
