namespace Game.Shared
{
    /// <summary>
    /// Quest property bit that GameStaticStateBase sets on quests whose minVersion is above the
    /// loaded static data version and clears again once the data catches up. It sits above the
    /// bits of QuestStaticBase.PropertiesEnum.
    /// </summary>
    public static class PropertyType
    {
        public const int WAIT = 1 << 4;
    }
}
