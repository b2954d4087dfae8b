/**
 * Sample implementation.
 * DLC script example.
 */

using UnityEngine;
using DLC;

/// <summary>
/// A concrete subclass for scene references, typed loosely as any UnityEngine.Object.
/// </summary>
[System.Serializable]
public class SceneRef:DLC.ObjectRef<UnityEngine.Object> {
}
