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

    // Unset references have an empty guid, as the engine's serializer leaves them.
    public PrefabRef IslandLevelPrefab = new PrefabRef { guid = "" };

    public TextAsset MidiDataFile;

    public Sprite Icon;

    public Sprite MapIcon;

    public ContextStatic defaultContext;

    public bool useCustomMapEntry;

    public PrefabRef customMapPrefab = new PrefabRef { guid = "" };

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
