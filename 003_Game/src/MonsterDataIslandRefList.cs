using System.Collections.Generic;
using DLC;
using UnityCommon.Singleton;

/// <summary>
/// Remembers the per-island monster data a screen or object has loaded, so it can release all of
/// them together when it closes.
/// </summary>
public class MonsterDataIslandRefList : List<ObjectRef<MonsterDataIsland>>
{
    /// <summary>
    /// Releases every loaded reference and empties the list, so a second call does nothing.
    /// </summary>
    public void Unload()
    {
        for (int i = 0; i < Count; i++)
        {
            if (this[i] != null)
            {
                SingletonBehaviour<GlobalLookupManager>.Instance.UnloadBundle(this[i]);
            }
        }
        Clear();
    }
}
