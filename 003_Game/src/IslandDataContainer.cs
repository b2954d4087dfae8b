using UnityEngine;
using Game;
using Game.Shared;

/// <summary>
/// One island of the catalogue: its static rules (IslandInfo) together with the assets the client
/// shows it with (level prefab, music, icons, map entry, default context bar).
/// </summary>
public class IslandDataContainer : DatabaseIDHolder
{
    public IslandStatic IslandInfo;

    public PrefabRef IslandLevelPrefab = new PrefabRef();

    public TextAsset MidiDataFile;

    public Sprite Icon;

    public Sprite MapIcon;

    public ContextStatic defaultContext;

    public bool useCustomMapEntry;

    public PrefabRef customMapPrefab = new PrefabRef();

    public IslandDataContainer()
    {
    }

    public IslandDataContainer(IslandStatic islandInfo)
    {
        IslandInfo = islandInfo;
    }

    public int getDatabaseID()
    {
        return IslandInfo.getDatabaseID();
    }
}
