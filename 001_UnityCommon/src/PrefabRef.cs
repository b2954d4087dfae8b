/**
 * Sample implementation.
 * DLC script example.
 */

using UnityEngine;
using DLC;

/// <summary>
/// A concrete non-generic subclass lets Unity serialize a reference to a GameObject asset.
/// </summary>
[System.Serializable]
public class PrefabRef:DLC.ObjectRef<GameObject> {
}
