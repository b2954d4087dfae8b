using System.Collections.Generic;
using Game.Shared;

namespace Game
{
    /// <summary>
    /// Progress of a structure's crafting queue, filled by GameServerState.craftingProgress: the
    /// queued recipe IDs, when the whole queue and the item now in work started, how many seconds
    /// each needs, and how many items are already complete.
    /// </summary>
    public class CraftingProgress
    {
        public List<int> queuedItems;

        public ServerTime totalStart;
        public int totalRequired;

        public ServerTime currentStart;
        public int currentRequired;

        public int complete;
        public int queued;
    }
}
