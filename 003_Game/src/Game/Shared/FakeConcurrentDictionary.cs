using System.Collections.Generic;

namespace Game.Shared
{
    /// <summary>
    /// Dictionary used where the shared code expects a concurrent dictionary; the client reads and
    /// writes it from the main thread only, so it needs no locking.
    /// </summary>
    public class FakeConcurrentDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
