/*
 * Runtime structures on an island and their static definitions, each built from JSON and written
 * back to it. StructureBase carries a level, a timestamp and an optional crafting queue. Queuing a
 * recipe scales its time modifier by the level-speed table of the structure's static data before
 * handing it to the queue. StructureStaticBase holds slot counts, level and island limits, and a
 * recipe book. It also holds references to a speed table, a diamond cost table and an upgrade
 * recipe, and it reports the items that the upgrade recipe requires.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Sirenix.OdinInspector;
using javax.json;
using OdinExtensions;

namespace Game.Shared
{
	public class StructureBase : WorldEntity
	{
		//
		// json keys
		//
		protected const String TIMESTAMP_KEY 		= "timestamp";
		protected const String CRAFT_KEY = "craft";
		protected const string LEVEL_KEY = "level";

		//
		// variables
		//
		protected long timestamp;
		public CraftingQueue craftingQueue;

		[ShowInInspector]
		protected int level = 1;

		// data access

		protected StructureBase(){}

		/// <summary>
		/// Each key is optional: without craft the queue stays null, without level the level stays
		/// 1, and without timestamp the timestamp stays 0.
		/// </summary>
		public StructureBase(int dataFormat, JsonObject json, int islandID) : base(dataFormat, json, islandID)
		{
			if(json.containsKey(CRAFT_KEY))
				craftingQueue = new CraftingQueue(dataFormat, json.getJsonObject(CRAFT_KEY));

			if (json.containsKey(LEVEL_KEY))
				level = json.getInt(LEVEL_KEY);

			if (json.containsKey(TIMESTAMP_KEY))
				timestamp = json.getJsonNumber(TIMESTAMP_KEY).longValue();
		}

		/// <summary>
		/// A newly created structure always gets an empty, seeded queue whose slot count comes from
		/// the static data for databaseId, so GameServerState must already hold that data.
		/// </summary>
		public StructureBase(int databaseId, int instanceID, int seed) : base(databaseId, instanceID)
		{
			craftingQueue = new CraftingQueue();
			craftingQueue.useSeed(seed);
			craftingQueue.internalSetSlotCount( GameServerState.Instance.getStaticData().structure(databaseId).baseSlotCount );
		}

		//
		// serialization
		//

		protected override JsonObjectBuilder	toJsonObjectBuilder()
		{
			var json = base.toJsonObjectBuilder();

			// A zero timestamp is left out and reads back as 0, which matches the loading
			// constructor.
			if(timestamp != 0)
				json.add( TIMESTAMP_KEY, 	timestamp 		    );
			// A null queue is left out, so a structure loaded without one still has none after a
			// round trip.
			if(craftingQueue != null )
				json.add( CRAFT_KEY, 		craftingQueue.toJson() );


			json.add( LEVEL_KEY, level );

			return json;
		}

		//
		// attribute access
		//


		public long getTimestamp 	(){  return timestamp;	}

		public override int 		getLevel(){ return level; }

		public override void 		setLevel(int level){this.level = level;}

		public void setTimestamp		(long newTimestamp)
		{
			timestamp = newTimestamp;
		}

		//
		// crafting
		//

		//start a recipe
		public void internalQueueRecipe( RecipeStatic recipe, ServerTime time, double timeModifier )
		{
			StructureStatic structureStatic = (StructureStatic)getStaticData();
			// Without a speed table the modifier passes through unchanged; with one, a modifier of
			// 1.0 and a table value of 0.8 at the current level gives 0.8.
			if(!structureStatic.levelSpeed.IsNull)
				timeModifier *= structureStatic.levelSpeed.Object.tableValue(level);

			// Needs craftingQueue to be set; a structure loaded from JSON with no craft key has
			// none.
			craftingQueue.internalAddQueue( recipe, time, timeModifier );

			// Notification logic runs after the recipe is queued and receives the already scaled
			// modifier; `this as Structure` passes null when this object is not a Structure.
			craftingQueue.handleNotificationLogic(recipe, time, timeModifier, this as Structure);
		}

	}

	public abstract class StructureStaticBase : WorldEntityStatic
	{
		protected const String RECIPES_KEY   = "recipes";
		protected const String BASE_SLOTS_KEY= "base_slots";
		protected const String MAX_SLOTS_KEY = "max_slots";
		protected const String MAX_LEVEL_KEY = "max_level";
		protected const String SPEED_TABLE_KEY= "speed_table";
		protected const String MULTIPLES_COST_KEY= "multiples_table";
		protected const String MAX_PER_ISLAND_KEY ="max_per_island";
		protected const String UPGRADE_RECIPE_KEY = "upgrade_recipe";

		[ShowInInspector]
		public int 		    baseSlotCount;
		[ShowInInspector]
		public int 		    maxSlotCount;
		[ShowInInspector]
		public int			maxLevel;
		[ShowInInspector]
		public int			maxPerIsland;

		[SerializeField]
		[ShowInInspector, FoldoutGroup("Recipes")]
		[Expandable]
		protected RecipeBookStatic recipeBook;

		[ShowInInspector]
		public XPTableDbRef levelSpeed = new XPTableDbRef();

		[SerializeField, ShowInInspector]
		[Expandable]
		protected XPTableDbRef diamondMultiplesCost = new XPTableDbRef();

		[SerializeField]
		[ShowInInspector]
		protected RecipeStaticDbRef upgradeRecipe = new RecipeStaticDbRef();

		protected StructureStaticBase(){}

		/// <summary>
		/// Unity ScriptableObject types are made with CreateInstance rather than new, so the object
		/// starts empty and fromJson then fills it.
		/// </summary>
		public static StructureStatic Create( int dataFormat, JsonObject obj ){
			var val = ScriptableObject.CreateInstance<StructureStatic>();
			val.fromJson(dataFormat, obj);
			return val;
		}

		public override void fromJson(int dataFormat, JsonObject obj)
		{
			//load base class variables
			base.fromJson(dataFormat, obj);

			//craftingsots
			baseSlotCount     = obj.getInt(BASE_SLOTS_KEY);
			// These slot and level keys, and the recipes array, are read without a containsKey
			// check, so the JSON must carry them.
			maxSlotCount      = obj.getInt(MAX_SLOTS_KEY);
			maxLevel 	      = obj.getInt(MAX_LEVEL_KEY);
			if (obj.containsKey(MAX_PER_ISLAND_KEY))
			{
				maxPerIsland = obj.getInt(MAX_PER_ISLAND_KEY);
			}
			else
			{
				// 0 means unlimited
				maxPerIsland = 0;
			}

			// A missing speed table or multiples table sets Id to 0 rather than keeping an earlier
			// value, so reloading clears them.
			if(obj.containsKey(SPEED_TABLE_KEY))
				levelSpeed.Id = obj.getInt(SPEED_TABLE_KEY);
			else
				levelSpeed.Id = 0;

			if (obj.containsKey(MULTIPLES_COST_KEY))
				diamondMultiplesCost.Id = obj.getInt(MULTIPLES_COST_KEY);
			else
				diamondMultiplesCost.Id = 0;

			//recipes
			recipeBook 		  = new RecipeBookStatic(obj.getJsonArray(RECIPES_KEY));
			// This guard ensures there is a reference whose Id can be set. A missing
			// upgrade_recipe key leaves whatever Id the reference already had.
			if (upgradeRecipe == null)
				upgradeRecipe = new RecipeStaticDbRef();
			if(obj.containsKey(UPGRADE_RECIPE_KEY))
				upgradeRecipe.Id = obj.getInt(UPGRADE_RECIPE_KEY);
		}

		/// <summary>
		/// Every key is written, including the optional ones with their 0 defaults, so the output
		/// always reloads through fromJson; recipeBook must be set.
		/// </summary>
		protected override JsonObjectBuilder	toJsonObjectBuilder()
		{
			var json = base.toJsonObjectBuilder();
			json.add( BASE_SLOTS_KEY ,  baseSlotCount );
			json.add( MAX_SLOTS_KEY ,   maxSlotCount  );
			json.add( MAX_LEVEL_KEY ,   maxLevel      );
			json.add( MAX_PER_ISLAND_KEY, maxPerIsland);
			json.add( SPEED_TABLE_KEY,  levelSpeed.Id );
			json.add( MULTIPLES_COST_KEY,diamondMultiplesCost.Id);
			json.add( RECIPES_KEY, 		recipeBook.toJson() );
			if (upgradeRecipe == null)
				upgradeRecipe = new RecipeStaticDbRef();
			json.add( UPGRADE_RECIPE_KEY, upgradeRecipe.Id);
			return json;
		}

		public override EntityType getType(){ return EntityType.STRUCTURE; 	}

		public XPTable getDiamondMultiplesCost()
		{
			return diamondMultiplesCost.Object;
		}

		public RecipeBookStatic getRecipeBook()
		{
			return recipeBook;
		}

		public void setRecipeBook(RecipeBookStatic book)
		{
			recipeBook = book;
		}

		/// <summary>
		/// True when the upgrade reference points at a recipe; the guard also replaces a null field
		/// as a side effect.
		/// </summary>
		public bool canUpgrade()
		{
			if (upgradeRecipe == null)
				upgradeRecipe = new RecipeStaticDbRef();
			return !(upgradeRecipe.IsNull);
		}

		/// <summary>
		/// Lists the static data of each upgrade requirement in recipe order, skipping requirements
		/// that have none; the list is empty when there is no upgrade recipe.
		/// </summary>
		public List<EntityStatic> structureUpgradeItems()
		{
			if (upgradeRecipe == null)
				upgradeRecipe = new RecipeStaticDbRef();
			var ret = new List<EntityStatic>();
			if (!upgradeRecipe.IsNull)
			{
				var inputs = upgradeRecipe.Object.getRequirements();
				for (int i = 0; i < inputs.Count; i++)
				{
					if (inputs[i].getStaticData() != null)
						ret.Add(inputs[i].getStaticData());
				}
			}
			return ret;
		}
	}

}
