/*
 * Holds a monster's per-island width, height and optional cost list, and reads and writes them as
 * JSON under fixed keys. The JSON constructor requires the width and height keys. It reads cost
 * only when that key is present, so otherwise the field keeps its default null.
 * toJsonObjectBuilder writes all three keys.
 */
namespace Game.Shared {
  #region MonsterIslandDataStaticBase
  using javax.json;
  using System;
  using System.Collections.Generic;
  using UnityEngine;

  [Serializable]
  public class MonsterIslandDataStaticBase {
    protected const string WIDTH_KEY = "width";
    protected const string HEIGHT_KEY = "height";
    protected const string COST_KEY = "cost";

    [AdvancedInspector.InspectAttribute]
    public int Width;
    [AdvancedInspector.InspectAttribute]
    public int Height;
    [AdvancedInspector.InspectAttribute(Priority = 100)]
    [AdvancedInspector.Expandable]
    [SerializeField]
    public List<InventoryEntity> cost;

    public MonsterIslandDataStaticBase() {}

    /// <summary>
    /// dataFormat is not used directly here; it is only passed on to the cost list parser.
    /// </summary>
    public MonsterIslandDataStaticBase(int dataFormat, JsonObject obj) {
      this.Width = obj.getInt(WIDTH_KEY);
      this.Height = obj.getInt(HEIGHT_KEY);
      if (obj.containsKey(COST_KEY)) {
        this.cost = InventoryEntityBase.jsonArrayToList(dataFormat, obj.getJsonArray(COST_KEY));
      }
    }

    public JsonObjectBuilder toJsonObjectBuilder() {
      JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
      builder.add(WIDTH_KEY, Width);
      builder.add(HEIGHT_KEY, Height);
      builder.add(COST_KEY, InventoryEntityBase.listToJsonArray(cost));
      return builder;
    }
  }
  #endregion MonsterIslandDataStaticBase
}
