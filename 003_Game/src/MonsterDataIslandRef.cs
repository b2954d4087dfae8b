using UnityEngine;
using DLC;

/// <summary>
/// A concrete non-generic subclass lets Unity serialize a reference to a monster's per-island
/// display data.
/// </summary>
[System.Serializable]
public class MonsterDataIslandRef : DLC.ObjectRef<MonsterDataIsland> {
}
