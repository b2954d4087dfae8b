/*
 * Spins its transform around the z axis by a fixed rate every frame and shows or hides its
 * GameObject on request.
 */
using UnityEngine;

public class LoadingIndicator : MonoBehaviour {
    void Start () {
	}

    void Update() {
        const float SPIN_RATE = 270;
        transform.rotation = transform.rotation * Quaternion.Euler(0, 0, transform.rotation.z - Time.deltaTime * SPIN_RATE);
    }

    public void SetActive(bool active) {
        gameObject.SetActive(active);
    }
}
