namespace Game.Shared
{
    /// <summary>
    /// What a quest keeps in the "data" array of its goal logs; stored in the quest's JSON as its
    /// integer value. Only TYPE_UNIQUE keeps values (the distinct IDs counted by Unique goals).
    /// </summary>
    public enum QuestGenericDataType
    {
        TYPE_NONE,
        TYPE_UNIQUE
    }
}
