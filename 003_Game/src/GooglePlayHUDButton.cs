/*
 * On click, sets blockAdsOnFocus, then shows Google Play achievements if signed in and otherwise
 * starts sign-in.
 */
using UnityEngine;
using UnityCommon.Singleton;

public class GooglePlayHUDButton : MonoBehaviour {

	void Awake () {
	}

	void OnClick () {
		
		UIManager.Instance.blockAdsOnFocus = true;
				
		if(GPManager.Instance.IsAuthenticated)
			GPManager.Instance.showAchievements();
		else
			GPManager.Instance.authenticate();
	}
}
