/*
 * Popup that shows a localized message in whichever of its two text targets is assigned and
 * activates itself. Hide deactivates it and then raises OnDismiss.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityCommon.Singleton;
using UnityEngine.SceneManagement;

public class CSRNotification : MonoBehaviour {

	public Text message;
	public UILabel label;

	public event Action OnDismiss;

	public void Show(string text)
	{
		if (this.message != null)
			this.message.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(text);

		if (this.label != null)
			this.label.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(text);

		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);

		if (OnDismiss != null)
			OnDismiss();
	}
}
