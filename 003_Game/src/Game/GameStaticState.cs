/*
 * Builds the game's static data set at runtime from the AllData singleton and writes parts of it
 * out as CSV text. BuildFromDataRuntime fills the inherited collections (items, islands, recipes,
 * quests, tables, genes, achievements, portraits) and two container lists of its own. While it
 * walks the entities, it also registers each monster's per-island data on the matching island. The
 * CSV generators read only the inherited items, recipes and lootTables, so they give useful output
 * only once those are filled. islandContainer and monsterContainer search the container lists, and
 * only BuildFromDataRuntime fills those lists.
 */
using Game.Shared;
using System.Collections.Generic;
using System;
using System.Linq;
using Game.Shared.Command;
using UnityEngine;
using System.Text;
using javax.json;

namespace Game
{
	public class GameStaticState : GameStaticStateBase
	{
		/// <summary>
		/// Filled in the same order as the inherited islands list, with one container added for
		/// each island.
		/// </summary>
		protected List<IslandDataContainer> islandContainers = new List<IslandDataContainer>();
		/// <summary>
		/// Can hold null entries: a monster whose container lookup failed is still added, as null.
		/// </summary>
		protected List<MonsterDataContainer> monsterContainers = new List<MonsterDataContainer>();

		/// <summary>
		/// Used only by BuildFromDataRuntime, which fills the collections itself.
		/// </summary>
		protected GameStaticState ()
		{
		}

		/// <summary>
		/// The JSON path leaves both container lists empty, so islandContainer and monsterContainer
		/// return null for every id on a state built this way.
		/// </summary>
		public GameStaticState( int dataFormat, JsonObject json ) : base( dataFormat, json )
		{
		}

		/// <summary>
		/// If AllData cannot be found, this logs a warning and returns a state with nothing loaded
		/// rather than null.
		/// </summary>
		public static GameStaticState BuildFromDataRuntime ()
		{
			GameStaticState state = new GameStaticState ();

			AllData allData = SingletonScriptableObjectWithPath<AllData>.Instance;
			if( allData != null )
			{
				state.playerStaticState = allData.PlayerStateStatic;
				state.dailyStaticState = allData.DailyQuestStatic;

				foreach( var item in allData.Islands.Items )
				{
					item.IslandInfo.BuildGridLookups();
					state.islandContainers.Add( item );
					state.islands.Add( item.IslandInfo );
				}
			
				foreach( var item in allData.Entities.Items )
				{
					var dbId = item.getDatabaseID();
					// The error is logged before Add, and Add still runs with the duplicate key.
					if( state.items.ContainsKey ( dbId ) )
					{
						Debug.LogErrorFormat( "Duplicate ID in entities: {0} | {1} => {2}", dbId, state.items[ dbId ].name, item.name );
					}
					state.items.Add ( dbId, item );

					MonsterStatic monsterStatic = item as MonsterStatic;
					if( monsterStatic != null )
					{
						// The container is added before the null check, which is why
						// monsterContainer has to skip nulls.
						MonsterDataContainer monsterContainer = allData.Monsters.FindByDatabaseID( monsterStatic.getDatabaseID() );
						state.monsterContainers.Add( monsterContainer );
						if( monsterContainer == null )
						{
							Debug.LogError( "Missing monster data for " + item.getName() + " Database ID: " + dbId );
							continue;
						}

						// Each island entry gives the target island two things, both keyed by this
						// monster's static data: teleport data and the entry's island-specific
						// data.
						foreach( MonsterDataContainer.IslandEntry islandMonsterDataEntry in monsterContainer.IslandData )
						{
							// teleport
							IslandDataContainer islandContainer = allData.Islands.FindByDatabaseID( islandMonsterDataEntry.island.Id );
							// FindByDatabaseID may return null. In that case the entry is
							// skipped, the same as when IslandInfo is unassigned.
							if( islandContainer == null || islandContainer.IslandInfo == null )
							{
								// The same message covers both a failed island lookup and an
								// island container with no IslandInfo.
								Debug.LogError( "ERROR: " + monsterContainer.MonsterInfo.getName() + " has an entry created for some teleport data, but no data has been assigned.");
								continue;
							}
							// The teleport data carries only the monster's own database id as its
							// target.
							Game.Shared.MonsterTeleportData teleport = new Game.Shared.MonsterTeleportData();
							teleport.targetMonsterId = monsterContainer.MonsterInfo.getDatabaseID();

							islandContainer.IslandInfo.internalAddMonsterMap( monsterContainer.MonsterInfo, teleport );

							islandContainer.IslandInfo.internalAddMonsterIslandDataMap( monsterContainer.MonsterInfo, islandMonsterDataEntry.data );
						}

					}
					else if( item is SpinnerBoardStatic )
					{
						// Spinner boards also stay in items, so they appear in both collections.
						state.spinnerBoards.Add( item as SpinnerBoardStatic );
					}
				}

				
				foreach( var item in allData.Recipes.Items )
				{
					state.recipes.Add( item );
				}

				// Quests is the only collection checked for null here.
				if( allData.Quests != null )
				{
					foreach( var item in allData.Quests.Items )
					{
						state.quests.Add( item );
					}
				}

				foreach( var item in allData.xpTables.Items )
				{
					state.xpTables.Add( item );
				}

				foreach( var item in allData.lootTables.Items )
				{
					state.lootTables.Add( item );
				}

				// The genes are copied in sortOrder, so monsterGenes keeps that order.
				foreach( MonsterGene gene in allData.monsterGenes.sortOrder )
				{
					state.monsterGenes.Add( gene );
				}
				
				foreach( var item in allData.Achievements.Items )
				{
					state.achievements.Add( item );
				}

				foreach( var item in allData.Portraits.Items )
				{
					state.portraits.Add( item );
				}
			}
			else
			{
				Debug.LogWarning( "Could not find AllData in scene" );
			}

			return state;
		}

		/// <summary>
		/// Writes one 24-column CSV row that matches the header in generateRecipeCSV: structure
		/// name and id, six recipe fields, four requirement pairs and four reward pairs, then a
		/// newline. A null structure is written as "null,null". Only the first four requirements
		/// and the first four rewards are written, and empty slots are padded with ",xx,0". For
		/// example, a recipe with one requirement and no rewards gets "--" as its reward type, one
		/// filled requirement pair, three ",xx,0" requirement pads and four ",xx,0" reward pads.
		/// </summary>
		public string printRecipe( StructureStatic struc, RecipeStatic curItem ){

			StringBuilder builder = new StringBuilder();
			if(struc == null){
				builder.Append("null,null");
			}else{
				builder.Append(struc.name+","+struc.getDatabaseID());
			}
			// The reward type column comes from the first reward only.
			if(curItem.getRewards().Count > 0){
				builder.Append(","+curItem.name+","+curItem.getDatabaseID()+","+curItem.getLevel()+","+curItem.getBaseTime()+","+ curItem.getRewards()[0].getStaticData().getType()+","+curItem.getInventoryVisible());
			}else{
				builder.Append(","+curItem.name+","+curItem.getDatabaseID()+","+curItem.getLevel()+","+curItem.getBaseTime()+",--,"+curItem.getInventoryVisible());
			}
			for(int j = 0; j < 4; j ++){
				if(j < curItem.getRequirements().Count){
					InventoryEntity io = curItem.getRequirements()[j];
					builder.Append( ","+io.getStaticData().name+","+io.getCount());
				}else{
					builder.Append(",xx,0");
				}
			}
			for(int j = 0; j < 4; j ++){
				if(j < curItem.getRewards().Count){
					InventoryEntity io = curItem.getRewards()[j];
					builder.Append( ","+io.getStaticData().name+","+io.getCount());
				}else{
					builder.Append(",xx,0");
				}
			}
			builder.Append("\n");

			return builder.ToString();
		}

		/// <summary>
		/// For each recipe this scans every item for the first structure whose recipe book contains
		/// it. The order of items.Values therefore decides which structure is credited when several
		/// share a recipe, and a recipe in no book is written against "null,null".
		/// </summary>
		public string generateRecipeCSV(){

			StringBuilder builder = new StringBuilder();
			builder.Append("stucture, structureID, recipe, recipeID, unlock, craftTime, rewardType, visible, ");
			builder.Append("req1Item, req1Count, req2Item, req2Count, req3Item, req3Count, req4Item, req4Count, ");
			builder.Append("reward1Item, reward1Count, reward2Item, reward2Count, reward3Item, reward3Count, reward4Item, reward4Count\n");

			foreach (RecipeStatic item in recipes)
			{
				StructureStatic entityStruct = null;
				foreach (EntityStatic e in items.Values) {
					if(e.getType() == EntityType.STRUCTURE){
						StructureStatic s = e as StructureStatic;
						if(s.getRecipeBook().containsRecipe(item)){
							entityStruct = s;
							break;
						}
					}
				}
				builder.Append(printRecipe( entityStruct, item ));
			}

			return builder.ToString();
		}



		/// <summary>
		/// Writes one 8-column row for each structure in items. secondCost is written as "x" when
		/// the structure has no diamond multiples cost.
		/// </summary>
		public string generateStructureCSV(){

			StringBuilder builder = new StringBuilder();
			builder.Append("name, id, unlock, value, secondCost, storeVisible, startSlots, maxSlots\n");

			foreach (EntityStatic e in items.Values)
			{
				if(e.getType () == EntityType.STRUCTURE){
					StructureStatic builtstructure = e as StructureStatic;
					if(builtstructure.getDiamondMultiplesCost() != null){
						builder.Append( builtstructure.name+",");
						builder.Append( builtstructure.getDatabaseID()+",");
						builder.Append( builtstructure.getLevel()+",");
						builder.Append( builtstructure.getCalculatedCoinValue().ToString()+",");
						// The table value at 2.0 + level × 0.03 is cut to an int, and then integer
						// division by 10 followed by × 10 rounds it down to a multiple of ten. For
						// example, at level 10 the argument is 2.3, and a table result of 137.8
						// becomes 137, then 13, then 130.
						builder.Append( (int)builtstructure.getDiamondMultiplesCost().tableDouble(2.0f+(builtstructure.getLevel()*0.03f))/10*10+",");
						builder.Append( builtstructure.getStoreVisible()+",");
						builder.Append( builtstructure.baseSlotCount+",");
						builder.Append( builtstructure.maxSlotCount+"\n");
					}
					else{
						builder.Append( builtstructure.name+",");
						builder.Append( builtstructure.getDatabaseID()+",");
						builder.Append( builtstructure.getLevel()+",");
						builder.Append( builtstructure.getCalculatedCoinValue().ToString()+",x,");
						builder.Append( builtstructure.getStoreVisible()+",");
						builder.Append( builtstructure.baseSlotCount+",");
						builder.Append( builtstructure.maxSlotCount+"\n");
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Writes one 9-column row for every entry in items, whatever its type.
		/// </summary>
		public string generateItemCSV(){

			StringBuilder builder = new StringBuilder();
			builder.Append("name, id, unlock, value, type, inventoryVisible, storeVisible, orders, minVersion\n");

			foreach (EntityStatic e  in items.Values)
			{
				builder.Append(e.name+",");
				builder.Append(e.getDatabaseID()+",");
				builder.Append(e.getLevel()+",");
				builder.Append(e.getCalculatedCoinValue().ToString()+",");
				builder.Append(e.getType()+",");
				builder.Append(e.getInventoryVisible()+",");
				builder.Append(e.getStoreVisible()+",");
				builder.Append(e.getIncludeInOrders()+",");
				builder.Append(e.minVersion+"\n");
			}
			return builder.ToString();
		}

		/// <summary>
		/// Writes one row for each recipe in each structure's book. A structure with an empty book
		/// still gets a single row with "xx,0", so every structure appears at least once.
		/// </summary>
		public string generateRecipeBooksCSV(){

			StringBuilder builder = new StringBuilder();
			builder.Append("stucture, structureID, recipe, recipeID\n");
			foreach (EntityStatic e in items.Values) {
				if(e.getType () == EntityType.STRUCTURE){
					StructureStatic structure = e as StructureStatic;
					if(structure.getRecipeBook().recipeCount() > 0){
						foreach (var s in structure.getRecipeBook().getRecipes()) {
							builder.Append(structure.name+",");
							builder.Append(structure.getDatabaseID()+",");
							builder.Append(s.Object.name+",");
							builder.Append(s.Id);
							builder.Append("\n");
						}
					}else{
						builder.Append(structure.name+",");
						builder.Append(structure.getDatabaseID()+",");
						builder.Append("xx,0\n");
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Writes 26 columns for each loot table: name, id, then eight result/id/chance triples.
		/// Entries after the eighth are dropped. Missing slots, null entries and entries with no
		/// entity are all padded with ",xx,xx,0".
		/// </summary>
		public string generateLootTableCSV(){

			StringBuilder builder = new StringBuilder();
			builder.Append("name, id, result1, id1, chance1, result2, id2, chance2, result3, id3, chance3, result4, id4, chance4, result5, id5, chance5, result6, id6, chance6, result7, id7, chance7, result8, id8, chance8\n");
			foreach (LootTableStatic l in lootTables) {
				string lootString = string.Empty;
				lootString += l.name+","+l.getDatabaseID();
				for(int j = 0; j < 8; j ++){
					if(j < l.getLootItems().Count && l.getLootItems()[j] != null && l.getLootItems()[j].getEntity() != null){
						LootItemStatic io = l.getLootItems()[j];
						lootString += ","+io.getEntity().getName()+","+io.getEntity().getDatabaseID()+","+io.getProbability();
					}else{
						lootString += ",xx,xx,0";
					}
				}
				builder.Append(lootString+"\n");

			}
			return builder.ToString();
		}

		/// <summary>
		/// Linear search that returns the first container with a matching database id, or null.
		/// </summary>
		public IslandDataContainer islandContainer( int id )
		{
			for( int i = 0; i < islandContainers.Count; ++i )
			{
				if( islandContainers[ i ].getDatabaseID() == id )
				{
					return islandContainers[ i ];
				}
			}
			return null;
		}

		/// <summary>
		/// Linear search over a list that can contain nulls, which are skipped.
		/// </summary>
		public MonsterDataContainer monsterContainer( int id )
		{
			for( int i = 0; i < monsterContainers.Count; ++i )
			{
				if( monsterContainers[ i ] != null && monsterContainers[ i ].getDatabaseID() == id )
				{
					return monsterContainers[ i ];
				}
			}
			return null;
		}


	}
}
