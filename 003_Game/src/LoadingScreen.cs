/*
 * Plays looping music that fades in from silence, shows a localized support ID whenever login info
 * updates, and can fade itself out and destroy itself. Start subscribes to the login update event
 * and OnDestroy unsubscribes from it. Update raises the volume until DoTransitionOut clears the
 * fade flag. DoTransitionOut then fades the panel alpha and the volume together before removing
 * the audio listener and the game object. LoadTip waits for an asset load and shows a random
 * localized tip.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Localization;

public class LoadingScreen : MonoBehaviour
{
	public AudioClip Music;
	public UILabel loadingTipLabel;
	public UILabel supportIdLabel;
	public UILabel serverInfo;
	public UIButton accountInfoButton;
	public LoadingScreenTipsRef loadingTips;
	private AudioSource asource;
	private float audiovel = 0f;
	private bool do_intro_fade = true;
	
	void Start() {
		
		Application.targetFrameRate = 30;
	
		asource = gameObject.AddComponent<AudioSource>();
		asource.clip = Music;
		asource.loop = true;
		asource.Play();
		// Volume is set to zero after Play, so the intro fade in Update starts from silence.
		asource.volume = 0f;
		do_intro_fade = true;
		loadingTipLabel.text = string.Empty;
		supportIdLabel.text = string.Empty;
		serverInfo.gameObject.SetActive(false);
		
		ReliableLoginInfo.Instance.loginUpdate += Instance_loginUpdate;
	}

	private void OnDestroy() {
		ReliableLoginInfo.Instance.loginUpdate -= Instance_loginUpdate;
	}
	
	void Instance_loginUpdate (string userGameId, string displayName, int level)
	{
		if (!string.IsNullOrEmpty(userGameId))
		{
			var supportString = "LOADING_SUPPORT_ID".Localize_Get();
			// The ID is upper-cased before it is put into the localized template.
			supportString = Regex.Replace(supportString, "{SUPPORT_ID}", userGameId.ToUpper());
			supportIdLabel.text = supportString;
		}
		else
		{
			supportIdLabel.text = string.Empty;
		}
	}

	void Update() {
		if (do_intro_fade) {
			if (asource.volume < 1.0f) {
				// The 1.5 second smoothing time sets the fade speed, and audiovel carries the
				// velocity from frame to frame.
				asource.volume = Mathf.SmoothDamp(asource.volume, 1.0f, ref audiovel, 1.5f);
			}
		}
	}
		
	public IEnumerator DoTransitionOut() {
		// Zeroing the velocity keeps any speed left over from the fade-in out of the fade-out.
		audiovel = 0;
		do_intro_fade = false;
		float alphavel = 0f;
		UIPanel panel = GetComponent<UIPanel>();
		var endFrame = new WaitForEndOfFrame();
		while (true) {
			panel.alpha = Mathf.SmoothDamp(panel.alpha, 0f, ref alphavel, 0.3f);
			asource.volume = Mathf.SmoothDamp(asource.volume, 0f, ref audiovel, 0.5f);
			// SmoothDamp only approaches zero, so these thresholds are what end the loop.
			if (panel.alpha <= 0.0001f && asource.volume <= 0.01f)
				break;
			
			yield return endFrame;
		}
		
		var oldListener = gameObject.GetComponentInChildren<AudioListener>();
		
		if (oldListener != null)
			Destroy(oldListener);
		
		Destroy(gameObject);
		
		UIManager.Instance.ClearPreloadedPrefabs();
		
		yield break;
	}


	public IEnumerator LoadTip()
	{
		var request = new DLC.WaitForObjLoadRequest<LoadingScreenTips>(this.loadingTips);
		
		yield return request;
		
		// If the load returns null, the label keeps the empty text set in Start.
		if (request.Result != null)
		{
			var tipKey = request.Result.RandomTip();
			tipKey = tipKey.Localize_Get();
			loadingTipLabel.text = tipKey;
		}
	}

	public void DisplayLastAccountInfo()
	{
		Debug.Log("Display Last Account Info");
		UIManager.Instance.PushMenu("menu_login_account_info", UIManager.Instance.frontPopupRoot);
	}
}
