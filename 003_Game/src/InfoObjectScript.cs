/*
 * Creates an info frame from a prefab under the UIManager object on the first press. No second
 * frame is made while the first one still exists.
 */
using UnityEngine;

public class InfoObjectScript : MonoBehaviour {

    public GameObject infoFramePrefab_;
    protected GameObject infoFrame_;

	void Start () {
	
	}
	
	void Update () {
	
	}

    void OnPress(bool isPressed)
    {
        if (isPressed && infoFrame_ == null)
        {
            // infoFrame_ stays set until the spawned frame is destroyed, which blocks duplicates.
            infoFrame_ = NGUITools.AddChild(UIManager.Instance.gameObject, infoFramePrefab_);
        }
    }

}
