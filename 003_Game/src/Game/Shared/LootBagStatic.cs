/*
 * Defines a loot bag as static data: fixed items that always drop, plus a table of weighted items
 * from which one entry is drawn per roll. It reads and writes its lists and asset name through
 * JSON on top of the base entity fields. Weighted picks use an alias table built on first use from
 * the table items' probabilities and then reused.
 */
using System.Collections.Generic;
using javax.json;
using UnityEngine;
using Sirenix.OdinInspector;
using OdinExtensions;
using Game.Shared;

namespace Game.Shared
{
	/// <summary>
	/// A collection of <see cref="Game.Shared.LootBagItemStatic"/> et al.
	/// </summary>
	public class LootBagStatic : EntityStatic
	{
		protected const string TABLE_ITEMS_KEY = "table";
		protected const string FIXED_ITEMS_KEY = "items";
		protected const string ASSET_NAME_KEY = "assetName";

		[ShowInInspector]
		[Expandable]
		[SerializeField]
		protected List<LootBagItem> fixedItems = new List<LootBagItem>();
		[ShowInInspector]
		[Expandable]
		[SerializeField]
		protected List<LootBagItemStatic> tableItems = new List<LootBagItemStatic>();

		/// <summary>
		/// Built lazily by nextRandomResult and kept for later draws.
		/// </summary>
		protected AliasMethod random;

		public LootBagStatic()
			: base()
		{
		}

		public static LootBagStatic Create(int dataFormat, JsonObject obj)
		{
			LootBagStatic data = LootBagStatic.CreateInstance<LootBagStatic>();
			data.fromJson(dataFormat, obj);
			return data;
		}

		/// <summary>
		/// Base fields load first; the asset name defaults to empty when its key is absent.
		/// </summary>
		public override void fromJson(int dataFormat, JsonObject obj)
		{
			base.fromJson(dataFormat, obj);
			this.fixedItems = LootBagItem.jsonArrayToListFixed(dataFormat, obj.getJsonArray(FIXED_ITEMS_KEY));
			this.tableItems = LootBagItemStatic.jsonArrayToListTable(dataFormat, obj.getJsonArray(TABLE_ITEMS_KEY));

			this.name = string.Empty;
			if(obj.containsKey(ASSET_NAME_KEY))
			{
				this.name = obj.getString(ASSET_NAME_KEY);
			}
		}
		
		protected override JsonObjectBuilder toJsonObjectBuilder()
		{
			JsonObjectBuilder json = base.toJsonObjectBuilder();
			json.add(FIXED_ITEMS_KEY, LootBagItem.listToJsonArrayFixed(this.fixedItems));
			json.add(TABLE_ITEMS_KEY, LootBagItemStatic.listToJsonArrayTable(this.tableItems));
			json.add(ASSET_NAME_KEY, this.name);

			return json;
		}

		/// <summary>
		/// Appends to ret rather than replacing it: every fixed item adds its output, then at most
		/// one table item is chosen. The same rng and count pass to each item.
		/// </summary>
		public void appendItemList(RNG rng, int count, List<LootBagItem> ret)
		{
			foreach (LootBagItem lootBagItem in this.fixedItems)
			{
				lootBagItem.appendItemList(rng, count, ret);
			}
			// An empty table makes no draw, so the alias table is never built.
			if (this.tableItems.Count > 0)
			{
				int random = this.nextRandomResult(rng);
				this.tableItems[random].appendItemList(rng, count, ret);
			}
		}

		public List<LootBagItem> calculateItemList(RNG rng, int count)
		{
			List<LootBagItem> ret = new List<LootBagItem>();
			this.appendItemList(rng, count, ret);
			return ret;
		}

		public override EntityType getType()
		{
			return EntityType.LOOT_BAG;
		}

		public List<LootBagItem> getFixedItems()
		{
			return this.fixedItems;
		}

		public List<LootBagItemStatic> getTableItems()
		{
			return this.tableItems;
		}

		/// <summary>
		/// Probabilities are taken from tableItems in list order, so the returned index points into
		/// that list; they are read only once, on the first draw.
		/// </summary>
		protected int nextRandomResult(RNG rng)
		{
			if (this.random == null)
			{
				List<double> ps = new List<double>();
				foreach (LootBagItemStatic item in this.tableItems)
				{
					ps.Add(item.getProbability());
				}
				this.random = new AliasMethod(ps);
			}
			return this.random.next(rng);
		}

		public static JsonArray listToJsonArray(List<LootBagStatic> list)
		{
			JsonArrayBuilder builder = GameServerStateBase.getJsonFactory().createArrayBuilder();

			foreach (LootBagStatic item in list)
			{
				builder.add(item.toJson());
			}
			return builder.build();
		}

		/// <summary>
		/// Each element is built as a full loot bag through Create.
		/// </summary>
		public static List<LootBagStatic> jsonArrayToList(int dataFormat, JsonArray contents)
		{
			List<LootBagStatic> arr = new List<LootBagStatic>();
			for (int i = 0; i < contents.size(); i++)
			{
				JsonObject itemJson = contents.getJsonObject(i);
				LootBagStatic item = LootBagStatic.Create(dataFormat, itemJson);
				arr.Add(item);
			}
			return arr;
		}
	}
}
