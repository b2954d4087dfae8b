/*
 * Scales the attached sprite every frame so it covers the whole screen while keeping its aspect
 * ratio. The screen size is first converted to UI units through the UIRoot's active height, then
 * the larger of the width and height fitting scales is applied.
 */
using UnityEngine;

public class LoadingScreenResizeRatioCorrect : MonoBehaviour {

    UIRoot uiroot;
    UI2DSprite spr;

    float uiroot_width;
    float uiroot_height;
	

    void Start()
    {
        spr = GetComponent<UI2DSprite>();

        if (spr)
            uiroot = spr.root;
        
    }
	// Update is called once per frame
	void Update () {
        if (spr) // background is ready
        {
            GetComponent<UIWidget>().MakePixelPerfect();

            // For example, an active height of 720 on a 1080-pixel-high screen gives 0.667, so a
            // 1920x1080 screen becomes 1280x720 UI units.
            float ratio = (float)uiroot.activeHeight / Screen.height;

            uiroot_width = Mathf.Ceil(Screen.width * ratio);
            uiroot_height = Mathf.Ceil(Screen.height * ratio);

            float uiX = uiroot_width;
            float uiY = uiroot_height;

            float newScaleX;
            float newScaleY;
            if (uiX > uiY)
            {
                newScaleX = uiX / spr.localSize.x;
                newScaleY = newScaleX;

                // If filling the width leaves the height short, the height scale is used instead,
                // so no edge stays uncovered.
                if (spr.localSize.y * newScaleY < uiY)
                {
                    newScaleY = uiY / spr.localSize.y;
                    newScaleX = newScaleY;
                }
            }
            else
            {
                newScaleY = uiY / spr.localSize.y;
                newScaleX = newScaleY;

                if (spr.localSize.x * newScaleX < uiX)
                {
                    newScaleX = uiX / spr.localSize.x;
                    newScaleY = newScaleX;
                }
            }

            transform.localScale = new Vector3(newScaleX,newScaleY);
        }

	}
}
