namespace Game.Shared
{
    /// <summary>
    /// Quest property bits by their rules name, for QuestStaticBase.hasProperty.
    /// </summary>
    public static class QuestPropertyEnum
    {
        /// <summary>
        /// Events a completed quest stored are replayed into the follow-up quests it adds.
        /// </summary>
        public const int PASS_EVENT_TO_NEXT_QUESTS = QuestStaticBase.PROP_PASSTHROUGH;
    }
}
