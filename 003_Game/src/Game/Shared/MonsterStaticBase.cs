/*
 * Static monster definition that adds bed count, an XP table reference, gene references and
 * optional default names to WorldEntityStatic. Create makes a ScriptableObject instance and fills
 * it through fromJson, and toJsonObjectBuilder writes the same keys back. Size and cost lookups
 * check the island's monster data map, keyed by this entity's database id, for per-island
 * overrides and otherwise fall back to the base values. getGenes resolves the gene references into
 * a cached list on demand.
 */
namespace Game.Shared {
  #region MonsterStaticBase
  using AdvancedInspector;
  using javax.json;
  using Localization;
  using System;
  using System.Collections.Generic;
  using UnityEngine;

  [AdvancedInspector.AdvancedInspector]
  public class MonsterStaticBase : WorldEntityStatic {
    #region Keys

    protected const string BEDS_KEY = "beds";
    protected const string XPTABLE_KEY = "xpTable";
    protected const string RAW_GENES = "rawGenes";
    protected const string DEFAULT_NAMES = "defaultNames";

    #endregion

    #region Fields
    [Inspect]
    [SerializeField]
    [Group("Data")]
    protected int beds = default(int);

    [UnityEngine.SerializeField]
    [Inspect]
    [Group("Data")]
    protected XPTableDbRef xpTable = new XPTableDbRef();

    [Inspect]
    [Group("Data")]
    [SerializeField]
    protected List<MonsterGeneDbRef> genes = null;

    [Inspect(Priority = 200)]
    [SerializeField]
    [Group("Text", Priority = -5)]
    public List<string> defaultNames = new List<string>();

    /// <summary>
    /// Resolved gene objects built by getGenes from the genes references.
    /// </summary>
    private List<MonsterGene> geneCache;
    #endregion

    protected MonsterStaticBase() { }

    public static MonsterStatic Create(int dataFormat, JsonObject obj) {
      MonsterStatic _static = UnityEngine.ScriptableObject.CreateInstance<MonsterStatic>();
      _static.fromJson(dataFormat, obj);
      return _static;
    }

    /// <summary>
    /// The beds and rawGenes keys are read without a presence check, while xpTable and defaultNames
    /// are optional. If xpTable is absent, the existing reference Id is kept. Each call replaces
    /// the genes and defaultNames lists.
    /// </summary>
    public override void fromJson(int dataFormat, JsonObject obj) {
      base.fromJson(dataFormat, obj);
      this.beds = obj.getInt(BEDS_KEY);

      if (obj.containsKey(XPTABLE_KEY)) {
        this.xpTable.Id = obj.getInt(XPTABLE_KEY);
      }
      genes = new List<MonsterGeneDbRef>();
      JsonArray array = obj.getJsonArray(RAW_GENES);
      for (int i = 0; i < array.size(); i++) {
        this.genes.Add(new MonsterGeneDbRef(array.getInt(i)));
      }
      this.defaultNames = new List<string>();
      if (obj.containsKey(DEFAULT_NAMES)) {
        array = obj.getJsonArray(DEFAULT_NAMES);
        for (int i = 0; i < array.size(); i++) {
          this.defaultNames.Add(array.getString(i));
        }
      }
    }

    /// <summary>
    /// Genes are written as their raw ids under rawGenes, which is the form fromJson reads back.
    /// </summary>
    protected override JsonObjectBuilder toJsonObjectBuilder() {
      JsonObjectBuilder builder = base.toJsonObjectBuilder();
      builder.add(BEDS_KEY, this.beds);
      builder.add(XPTABLE_KEY, this.xpTable.Id);
      JsonArrayBuilder gBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
      foreach (MonsterGeneDbRef gene in this.genes) {
        gBuilder.add(gene.Id);
      }
      builder.add(RAW_GENES, gBuilder);
      JsonArrayBuilder nameBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
      foreach (string name in defaultNames) {
        nameBuilder.add(name);
      }
      builder.add(DEFAULT_NAMES, nameBuilder);
      return builder;
    }

    public int getBeds() => beds;

    public XPTable getXPTable() {
      return xpTable.Object;
    }

    public void setXPTable(XPTable xp) {
      xpTable.Object = xp;
    }

    public List<MonsterGene> getGenes() {
      // The cache is rebuilt only when it is absent or its count differs from genes. A change that
      // keeps the same count returns the earlier list.
      if (geneCache == null || geneCache.Count != genes.Count) {
        geneCache = new List<MonsterGene>();
        for (int i = 0; genes != null && i < genes.Count; i ++) {
          geneCache.Add(genes[i].Object);
        }
      }
      return geneCache;
    }

    /// <summary>
    /// Returns null when the island's map has no entry for this entity's database id.
    /// </summary>
    protected MonsterIslandDataStatic getMonsterIslandData(int islandId) {
      var island = GameServerStateBase.island(islandId);
      if (island.getMonsterIslandDataMap().ContainsKey(getDatabaseID())) {
        return island.getMonsterIslandDataMap()[getDatabaseID()];
      }
      return null;
    }

    /// <summary>
    /// An islandId of -1 skips the island lookup. When an entry exists, its Width is used even if
    /// it is zero.
    /// </summary>
    public override int getWidth(int islandId) {
      int width = this.width;
      if (islandId != -1) {
        MonsterIslandDataStatic data = getMonsterIslandData(islandId);
        if (data != null) {
          width = data.Width;
        }
      }
      return width;
    }

    /// <summary>
    /// Unlike getWidth, an override of zero falls back to the base value. For example, an island
    /// Height of 0 with a base height of 2 returns 2.
    /// </summary>
    public override int getHeight(int islandId) {
      int height = 0;
      if (islandId != -1) {
        MonsterIslandDataStatic data = getMonsterIslandData(islandId);
        if (data != null) {
          height = data.Height;
        }
      }
      return height == 0 ? this.height : height;
    }

    public override EntityType getType() => EntityType.MONSTER;

    /// <summary>
    /// Picks one of the default names through the rng when the list is non-empty; otherwise it
    /// returns the localized entity name.
    /// </summary>
    public string getDefaultName(RNG rng) {
      if (defaultNames != null && defaultNames.Count > 0) {
        return defaultNames[rng.rand(0, defaultNames.Count)];
      } else {
        return this.entityName.Localize_Get();
      }
    }

    #region StructureCost
    /// <summary>
    /// There is no -1 check here, so islandId always goes to the island lookup. An override that is
    /// null or empty falls back to the base cost.
    /// </summary>
    public override List<InventoryEntity> getCost(int islandId) {
      MonsterIslandDataStatic data = getMonsterIslandData(islandId);
      if (data == null || data.cost == null || data.cost.Count == 0) {
        return base.getCost(islandId);
      }
      return data.cost;
    }

    #endregion

  }
  #endregion MonsterStaticBase
}
