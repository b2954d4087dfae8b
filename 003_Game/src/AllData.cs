using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Game;
using Game.Shared;
using javax.json;

/// <summary>
/// The static catalogue: islands, monsters and every other entity, recipes, quests, achievements,
/// XP and loot tables, genes, portraits, hidden objects, the player and daily quest rules, plus the
/// menu sounds and tutorial setup the screens use. The catalogue itself is read from the static
/// data file, which is in the game's static-data JSON format (the format GameStaticStateBase reads
/// and toJson writes); beside that format, the file holds the hidden objects and the art its
/// entries name, which the static state does not read. GameStaticState.BuildFromDataRuntime then
/// builds the game's static state from it.
/// </summary>
public class AllData : SingletonScriptableObjectWithPath<AllData>, IScriptablePath
{
    /// <summary>
    /// The static data file, in the streaming assets folder.
    /// </summary>
    public const string DATA_FILE_NAME = "AllData.json";

    /// <summary>
    /// The file's section of hidden objects (the crystals), which the static state does not read.
    /// </summary>
    public const string HIDDEN_OBJECTS_KEY = "hiddenObjects";

    // The art an entry of the file may name: an entity's icon and a portrait's image.
    private const string ICON_KEY = "icon";
    private const string IMAGE_KEY = "image";

    // An island's monster entry may name the monster's island data (its animations and song there).
    private const string ISLAND_DATA_KEY = "island_data";

    // An island's entity types the store offers there (set on the island asset in the inspector).
    private const string PLACABLE_TYPES_KEY = "placableTypes";

    // The file's sections whose entries may name their art.
    private static readonly string[] ART_SECTIONS = { GameStaticStateBase.ITEMS_KEY, GameStaticStateBase.DECORATIONS_KEY, GameStaticStateBase.MONSTERS_KEY, GameStaticStateBase.STRUCTURES_KEY, GameStaticStateBase.PORTRAITS_KEY };

    /// <summary>
    /// A list of catalogue entries that can be looked up by database id.
    /// </summary>
    [Serializable]
    public class DataList<T> where T : class, DatabaseIDHolder
    {
        public List<T> Items = new List<T>();

        /// <summary>
        /// Returns null when no entry has the id.
        /// </summary>
        public T FindByDatabaseID(int databaseId)
        {
            return GameStaticStateBase.findInList(databaseId, Items);
        }
    }

    /// <summary>
    /// The genes in the order the game sorts them by.
    /// </summary>
    [Serializable]
    public class GeneList
    {
        public List<MonsterGene> sortOrder = new List<MonsterGene>();
    }

    /// <summary>
    /// Sounds the menus and in-world objects play for common events.
    /// </summary>
    [Serializable]
    public class MenuSounds
    {
        public AudioClip SoundError;
        public AudioClip SoundPurchase;
        public AudioClip SoundTapItem;
        public AudioClip SoundDropItem;
        public AudioClip SoundStorageFull;
        public AudioClip SoundStorageItemAdded;
        public AudioClip SoundItemEntersVault;
        public AudioClip SoundGainCoins;
        public AudioClip SoundGainDiamonds;
        public AudioClip SoundNewQuest;
        public AudioClip SoundQuestProgress;
        public AudioClip SoundQuestComplete;
        public AudioClip SoundProgressBarStarts;
    }

    /// <summary>
    /// Reads the static data sections with the game's own parser, and gives access to the XP
    /// tables, which the static state keeps to itself.
    /// </summary>
    private class CatalogueReader : GameStaticState
    {
        public CatalogueReader(int dataFormat, JsonObject json) : base(dataFormat, json)
        {
        }

        public List<XPTable> XPTables
        {
            get { return xpTables; }
        }
    }

    public MenuSounds MenuData = new MenuSounds();

    public TutorialManagerStatic tutorials;

    public PlayerStateStatic PlayerStateStatic;

    public DailyQuestStaticState DailyQuestStatic;

    public DataList<IslandDataContainer> Islands = new DataList<IslandDataContainer>();

    public DataList<MonsterDataContainer> Monsters = new DataList<MonsterDataContainer>();

    public DataList<EntityStatic> Entities = new DataList<EntityStatic>();

    public DataList<RecipeStatic> Recipes = new DataList<RecipeStatic>();

    public DataList<QuestStatic> Quests = new DataList<QuestStatic>();

    public DataList<QuestStatic> Achievements = new DataList<QuestStatic>();

    public DataList<XPTable> xpTables = new DataList<XPTable>();

    public DataList<LootTableStatic> lootTables = new DataList<LootTableStatic>();

    public GeneList monsterGenes = new GeneList();

    public DataList<PortraitStatic> Portraits = new DataList<PortraitStatic>();

    public DataList<HiddenObjectStatic> HiddenObjects = new DataList<HiddenObjectStatic>();

    /// <summary>
    /// The in-world prefab of a structure or decoration, or a star-chart board's (set in the inspector), by database id.
    /// </summary>
    [Serializable]
    public class EntityPrefab
    {
        public int databaseId;
        public PrefabRef prefab;
    }

    public List<EntityPrefab> EntityPrefabs = new List<EntityPrefab>();

    /// <summary>
    /// Loads the AllData asset (or makes an empty one when no asset is referenced), fills its
    /// catalogue from the static data file, makes it the instance and tells the server state that
    /// the static data is ready.
    /// </summary>
    public static IEnumerator PerformLoad(MonoBehaviour owner, AllDataRef allDataRef)
    {
        AllData allData = null;
        if (allDataRef)
        {
            DLC.WaitForObjLoadRequest<AllData> request = new DLC.WaitForObjLoadRequest<AllData>(allDataRef);
            yield return request;
            allData = request.Result;
        }
        if (allData == null)
        {
            allData = ScriptableObject.CreateInstance<AllData>();
        }

        string text = null;
        yield return owner.StartCoroutine(ReadDataFile(delegate(string result) { text = result; }));

        if (string.IsNullOrEmpty(text))
        {
            Debug.LogError("Could not read the static data file " + DataFilePath);
        }
        else
        {
            allData.fromJson(GameServerState.Instance.getDataFormatVersion(), JsonReader.createReader(text).readObject());
        }

        Instance = allData;

        GameServerState.Instance.AllDataReady(GameServerState.Instance.getStaticDataVersion());
    }

    public static string DataFilePath
    {
        get { return Path.Combine(Application.streamingAssetsPath, DATA_FILE_NAME); }
    }

    /// <summary>
    /// Paths with a scheme, such as Android's jar URLs, cannot be read with File, so they go
    /// through WWW. A file that cannot be read gives null.
    /// </summary>
    private static IEnumerator ReadDataFile(Action<string> onRead)
    {
        string path = DataFilePath;
        string text = null;
        if (path.Contains("://"))
        {
            WWW reader = new WWW(path);
            while (!reader.isDone)
            {
                yield return null;
            }
            text = reader.text;
        }
        else
        {
            try
            {
                text = File.ReadAllText(path);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }
        onRead(text);
    }

    /// <summary>
    /// Replaces the catalogue with the one in json. Each island gets a container, and each monster
    /// a container with one entry per island whose monster data lists it.
    /// </summary>
    public void fromJson(int dataFormat, JsonObject json)
    {
        CatalogueReader catalogue = new CatalogueReader(dataFormat, json);

        // The island camera prefab is the asset's own (set in the inspector), not the file's.
        GameObject islandCamera = PlayerStateStatic != null ? PlayerStateStatic.DefaultIslandCamera : null;
        PlayerStateStatic = catalogue.getPlayerStaticState();
        PlayerStateStatic.DefaultIslandCamera = islandCamera;
        DailyQuestStatic = catalogue.getDailyQuestStaticState();

        Entities.Items = new List<EntityStatic>(catalogue.itemList().Values);
        Recipes.Items = new List<RecipeStatic>(catalogue.recipeList());
        Quests.Items = new List<QuestStatic>(catalogue.questList());
        Achievements.Items = new List<QuestStatic>(catalogue.achievementList());
        xpTables.Items = new List<XPTable>(catalogue.XPTables);
        lootTables.Items = new List<LootTableStatic>(catalogue.getLootTables());
        monsterGenes.sortOrder = new List<MonsterGene>(catalogue.monsterGeneList());
        Portraits.Items = new List<PortraitStatic>(catalogue.portraitList());

        // The hidden objects are the asset's own (their prefab and animation are set in the
        // inspector), listed in the file's order; their rules are the file's. They are entities of
        // the catalogue like the others.
        JsonArray hiddenObjects = json.getJsonArray(HIDDEN_OBJECTS_KEY);
        List<HiddenObjectStatic> hiddenAssets = HiddenObjects.Items;
        HiddenObjects.Items = new List<HiddenObjectStatic>();
        for (int i = 0; hiddenObjects != null && i < hiddenObjects.size(); i++)
        {
            HiddenObjectStatic hidden = i < hiddenAssets.Count ? hiddenAssets[i] : ScriptableObject.CreateInstance<HiddenObjectStatic>();
            hidden.fromJson(dataFormat, hiddenObjects.getJsonObject(i));
            HiddenObjects.Items.Add(hidden);
            Entities.Items.Add(hidden);
        }

        // Entity assets are named by their catalogue names (bundle assets refer to them by name,
        // and the currency store finds its packs by the currency's name), and the art references
        // set on them in the inspector are the ones the file's entries name.
        foreach (EntityStatic entity in Entities.Items)
        {
            entity.name = entity.getName();
        }
        foreach (string section in ART_SECTIONS)
        {
            JsonArray entries = json.getJsonArray(section);
            for (int i = 0; entries != null && i < entries.size(); i++)
            {
                JsonObject entry = entries.getJsonObject(i);
                EntityStatic entity = Entities.FindByDatabaseID(entry.getInt("database_id"));
                if (entry.containsKey(ICON_KEY))
                {
                    entity.IconRef.guid = entry.getString(ICON_KEY);
                }
                if (entry.containsKey(IMAGE_KEY))
                {
                    ((PortraitStatic)entity).Image = new TextureRef() { guid = entry.getString(IMAGE_KEY) };
                }
            }
        }

        // Each island container's assets (level prefab, music, icons, set in the inspector) are
        // the asset's own, listed in the file's island order; the island rules are the file's.
        // The grids get names, as assets have, by which the level prefabs' chunks refer to them.
        List<IslandStatic> islands = catalogue.islandList();
        List<IslandDataContainer> islandAssets = Islands.Items;
        Islands.Items = new List<IslandDataContainer>();
        for (int i = 0; i < islands.Count; i++)
        {
            IslandDataContainer container = i < islandAssets.Count ? islandAssets[i] : new IslandDataContainer();
            container.IslandInfo = islands[i];
            foreach (GridStatic grid in islands[i].Grids)
            {
                grid.name = "Island " + islands[i].getDatabaseID() + " Grid " + grid.gridId;
            }
            Islands.Items.Add(container);
        }

        // Each entity is an asset named as the catalogue names it, so assets can refer to it.
        foreach (EntityStatic entity in Entities.Items)
        {
            entity.name = entity.entityName;
        }

        // The intro tutorial's steps are loaded with this asset, before the catalogue exists, so
        // their quest and entities are the catalogue's of the names they refer to.
        if (tutorials != null && tutorials.introTutorial != null)
        {
            foreach (TutorialStatic step in tutorials.introTutorial.tutorialSteps)
            {
                if (step.TutorialQuest != null)
                {
                    step.TutorialQuest = Quests.Items.Find(q => q.name == step.TutorialQuest.name);
                }
                if (step.TutorialEntityStatic != null)
                {
                    step.TutorialEntityStatic = step.TutorialEntityStatic.ConvertAll(e => Entities.Items.Find(x => x.name == e.name));
                }
            }
        }

        // The catalogue's structures, decorations and star-chart boards get their prefabs from the asset.
        foreach (EntityPrefab entry in EntityPrefabs)
        {
            EntityStatic entity = Entities.FindByDatabaseID(entry.databaseId);
            if (entity is StructureStatic)
            {
                ((StructureStatic)entity).InstancePrefab = entry.prefab;
            }
            else if (entity is DecorationStatic)
            {
                ((DecorationStatic)entity).InstancePrefab = entry.prefab;
            }
            else if (entity is SpinnerBoardStatic)
            {
                ((SpinnerBoardStatic)entity).InstancePrefab = entry.prefab;
            }
        }

        JsonArray islandEntries = json.getJsonArray(GameStaticStateBase.ISLANDS_KEY);
        for (int i = 0; islandEntries != null && i < islandEntries.size(); i++)
        {
            JsonObject islandEntry = islandEntries.getJsonObject(i);
            JsonArray placableTypes = islandEntry.containsKey(PLACABLE_TYPES_KEY) ? islandEntry.getJsonArray(PLACABLE_TYPES_KEY) : null;
            for (int j = 0; placableTypes != null && j < placableTypes.size(); j++)
            {
                islands[i].placableTypes.Add((EntityType)Enum.Parse(typeof(EntityType), placableTypes.getString(j)));
            }
            JsonArray monsterEntries = islandEntry.containsKey("monsterIslandMap") ? islandEntry.getJsonArray("monsterIslandMap") : null;
            for (int j = 0; monsterEntries != null && j < monsterEntries.size(); j++)
            {
                JsonObject entry = monsterEntries.getJsonObject(j);
                if (entry.containsKey(ISLAND_DATA_KEY))
                {
                    islands[i].getMonsterIslandDataMap()[entry.getInt("monsterId")].IslandMonsterData = new MonsterDataIslandRef { guid = entry.getString(ISLAND_DATA_KEY) };
                }
            }
        }

        Monsters.Items = new List<MonsterDataContainer>();
        foreach (EntityStatic entity in Entities.Items)
        {
            MonsterStatic monster = entity as MonsterStatic;
            if (monster == null)
            {
                continue;
            }
            // Its egg (art set on the asset in the inspector) is blank.
            if (monster.Egg == null)
            {
                monster.Egg = ScriptableObject.CreateInstance<AlphaSprite>();
            }
            MonsterDataContainer container = new MonsterDataContainer(monster);
            for (int i = 0; i < islands.Count; i++)
            {
                MonsterIslandDataStatic data;
                if (islands[i].getMonsterIslandDataMap().TryGetValue(monster.getDatabaseID(), out data))
                {
                    // Serialized references are never null in a loaded asset, so an entry read
                    // from the file gets an empty one when it names none.
                    if (data.IslandMonsterData == null)
                    {
                        data.IslandMonsterData = new MonsterDataIslandRef { guid = "" };
                    }
                    container.IslandData.Add(new MonsterDataContainer.IslandEntry(islands[i], data));
                }
            }
            Monsters.Items.Add(container);
        }
    }
}
