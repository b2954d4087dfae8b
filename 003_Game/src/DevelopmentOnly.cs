using UnityEngine;

/// <summary>
/// Destroys its game object on awake
/// </summary>
public class DevelopmentOnly : MonoBehaviour {
	/// <summary>
	/// DestroyImmediate removes the object in Awake, before any other script on it runs Start.
	/// </summary>
	void Awake() {
		DestroyImmediate(gameObject);
	}
}
