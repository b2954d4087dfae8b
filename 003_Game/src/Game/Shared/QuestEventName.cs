namespace Game.Shared
{
    /// <summary>
    /// Events that quest goals listen for. Quests, goals and daily quests store them as their
    /// integer value, so the order of the members is part of the data format; each has a bound
    /// value type in QuestEventDefinition.Info.
    /// </summary>
    public enum QuestEventName
    {
        INVALID,
        MONSTER_STATIC,
        STRUCTURE_STATIC,
        WORLDENTITY_STATIC,
        ISLAND_STATIC,
        QUEST_STATIC,
        RECIPE_STATIC,
        CRAFT_ITEM,
        STRUCTURE_BUY,
        MONSTER_HATCH,
        BOAT_FEED,
        MONSTER_FEED_QUEST,
        MONSTER_FEED_ORDER,
        COUNT,
        MONSTER_LEVEL,
        PLAYER_LEVEL,
        ORDER_PART,
        OBSTACLE_REMOVE,
        TUTORIAL_COMPLETE,
        FIND_HIDDEN_ITEM,
        MONSTER_ENTER_CAVE,
        CAVE_COLLECT_ITEM,
        STRUCTURE_LEVEL,
        TELEPORT_MONSTER_STATIC,
        TELEPORT_ISLAND_STATIC,
        FRIEND_HELPED,
        ENTITY_SELL,
        MARKET_AD_CREATE,
        MARKET_AD_SELL,
        BOAT_ORDER_COMPLETE,
        VIEW_CREDITS,
        MONSTER_RENAME,
        USE_BULLETIN_BOARD,
        VISIT_ISLAND,
        VIEW_MODE,
        IN_INVENTORY,
        HATCH_ELEMENT,
        DECORATION_STATIC,
        ENTITY_BUY,
        PLAYER_REACH_LEVEL,
        ENTITY_REACH_LEVEL,
        TELEPORT,
        OBSTACLE_REMOVE_REWARD,
        STRUCTURE_BUY_DIAMONDS,
        STRUCTURE_OWNED,
        STARCHART_ACQUIRED,
        MONSTER_BONUS_ASSIGNED
    }
}
