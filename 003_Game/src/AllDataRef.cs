using UnityEngine;
using DLC;

/// <summary>
/// A concrete non-generic subclass lets Unity serialize a reference to the AllData asset.
/// </summary>
[System.Serializable]
public class AllDataRef : DLC.ObjectRef<AllData> {
}
