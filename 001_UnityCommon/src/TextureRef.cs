/**
 * Sample implementation.
 * DLC script example.
 */

using UnityEngine;
using DLC;

/// <summary>
/// A concrete non-generic subclass lets Unity serialize a reference to a Texture asset.
/// </summary>
[System.Serializable]
public class TextureRef:DLC.ObjectRef<Texture> {
}
