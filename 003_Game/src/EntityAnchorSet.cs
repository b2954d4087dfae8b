using System.Collections.Generic;
using System;
using UnityEngine;
using UnityCommon.Anim2D;
using Sirenix.OdinInspector;

/// <summary>
/// Serializable so that Unity serializes it and the inspector can edit anchor sets in lists.
/// </summary>
[Serializable]
// declared outside of th class since it would get complicated to serialize two classes with the same name and different namespaces
public class EntityAnchorSet {

    public string name;
    public enum AnchorLocation
    {

        GameObject,
        HUD,
        ResultSlot

    }

    public AnchorLocation location;
    public GameObject objectToCreate;
    public Color color;
    /// <summary>
    /// Offsets in sprite space; EntitySpriteAnchors turns them into world positions.
    /// </summary>
    public List<Vector2> dropPoints;
}
