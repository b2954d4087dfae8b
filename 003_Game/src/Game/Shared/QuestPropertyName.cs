namespace Game.Shared
{
    /// <summary>
    /// Quest property bits by the name the quest menu uses, for QuestStaticBase.hasProperty.
    /// </summary>
    public static class QuestPropertyName
    {
        /// <summary>
        /// A daily quest: the quest menu badges and counts these separately.
        /// </summary>
        public const int Daily = 1 << 6;
    }
}
