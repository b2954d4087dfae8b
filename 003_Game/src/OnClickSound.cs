/*
 * Plays the assigned clip through AudioManager when this object receives an OnClick message.
 */
using UnityEngine;

public class OnClickSound : MonoBehaviour {

	public AudioClip sound;

	void OnClick () {
		AudioManager.PlaySound(sound);
	}
}
