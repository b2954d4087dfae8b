namespace Game.Shared
{
    /// <summary>
    /// Values kept in a structure's crafting queue specialized data.
    /// </summary>
    public static class StructureQueue
    {
        /// <summary>
        /// Stage of the airship held in specialized data slot 0: 1 while it docks with an order
        /// (boatIsReseting), DEPARTING once the order is done (boatOrderIsReady), after which the
        /// finished departure resets it to docking.
        /// </summary>
        public enum SpecializedDataIndex
        {
            DEPARTING = 2
        }
    }
}
