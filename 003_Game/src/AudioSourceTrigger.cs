/*
 * Gives a parameterless method that starts the assigned AudioSource.
 */
using UnityEngine;

public class AudioSourceTrigger : MonoBehaviour {

    public AudioSource audioSource;
	
	public void Play () {
        audioSource.Play();
	}
}
