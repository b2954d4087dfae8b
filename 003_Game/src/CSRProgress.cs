/*
 * Busy indicator shown and hidden by toggling its GameObject; Hide also raises OnDismiss.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

public class CSRProgress : MonoBehaviour {

	public event Action OnDismiss;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);

		if (OnDismiss != null)
			OnDismiss();
	}
}
