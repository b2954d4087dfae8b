namespace Game.Shared
{
    /// <summary>
    /// Kind of a static entity, as returned by EntityStaticBase.getType and its overrides.
    /// STRUCTURE, OBSTACLE, NURSERY and CASTLE are all structures (GameStaticStateBase.isStructure).
    /// Dictionaries keyed by it use EntityTypeComparer, which hashes by the integer value.
    /// </summary>
    public enum EntityType
    {
        INVALID,
        GENERIC,
        MONSTER,
        STRUCTURE,
        OBSTACLE,
        NURSERY,
        CASTLE,
        DECORATION,
        RECIPE,
        LOOT_TABLE,
        LOOT_BAG,
        SPINNERBOARD,
        PORTRAIT
    }
}
