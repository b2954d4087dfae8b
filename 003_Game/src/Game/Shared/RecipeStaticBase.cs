/*
 * Defines a recipe entity with a base time, requirement and reward item lists and a rewardable
 * flag, extending the JSON read and write of EntityStatic. Create makes a RecipeStatic instance
 * and fills it through fromJson. The static addRewardToList and internalFindReward turn the reward
 * entries into concrete inventory entities, optionally dropping items above the player's level.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using OdinExtensions;
using javax.json;

namespace Game.Shared {
	public class RecipeStaticBase : EntityStatic {

		#region "json constants"
		protected const string REQUIREMENTS_KEY = "requirements";
		protected const string REWARDS_KEY = "rewards";
		protected const string BASE_TIME_KEY = "base_time";
		protected const string REWARDABLE_KEY = "rewardable";
		#endregion

		#region "member variables"

		[ShowInInspector, SerializeField, TimeEditor]
		protected int baseTime;
		[ShowInInspector, SerializeField]
		protected bool rewardable;
		[ShowInInspector, SerializeField, Expandable]
		protected List<InventoryEntity> requirements = new List<InventoryEntity>();
		[ShowInInspector, SerializeField, Expandable]
		protected List<InventoryEntity> rewards = new List<InventoryEntity>();

		#endregion

		#region "constructors"

		public RecipeStaticBase() { }

		public static RecipeStatic Create(int dataFormat, JsonObject obj)
		{
			RecipeStatic rs = CreateInstance<RecipeStatic>();
			// fromJson runs on the new instance before it is returned, so callers receive a fully
			// loaded recipe.
			rs.fromJson(dataFormat, obj);
			return rs;
		}

		public override void fromJson(int dataFormat, JsonObject obj) {
			// Base fields are read first; then base_time, requirements and rewards are required,
			// and both lists are replaced rather than appended to.
			base.fromJson(dataFormat, obj);
			baseTime = obj.getInt(BASE_TIME_KEY);
			requirements = InventoryEntityBase.jsonArrayToList(dataFormat, obj.getJsonArray(REQUIREMENTS_KEY));
			rewards = InventoryEntityBase.jsonArrayToList(dataFormat, obj.getJsonArray(REWARDS_KEY));
			if (obj.containsKey(REWARDABLE_KEY))
				rewardable = obj.getBoolean(REWARDABLE_KEY);			
		}

		public override JsonObject toJson() {
			// Builds through toJsonObjectBuilder so subclasses can add keys by overriding the
			// builder step.
			return this.toJsonObjectBuilder().build();			
		}

		protected override JsonObjectBuilder toJsonObjectBuilder() {		
			JsonObjectBuilder b = base.toJsonObjectBuilder();
			b.add(BASE_TIME_KEY, baseTime);
			b.add(REQUIREMENTS_KEY, InventoryEntityBase.listToJsonArray(this.requirements));
			b.add(REWARDS_KEY, InventoryEntityBase.listToJsonArray(this.rewards));
			b.add(REWARDABLE_KEY, rewardable);
			return b;
		}

		#endregion

		public override EntityType getType() {
			return EntityType.RECIPE;
		}

		public int getBaseTime() {
			return this.baseTime;
		}

		public void setBaseTime(int value) {
			this.baseTime = value;
		}

		public List<InventoryEntity> getRequirements() {
			return requirements;
		}

		public List<InventoryEntity> getRewards() {
			return rewards;
		}

		public bool getRewardable(){ return rewardable; }

		public static void addRewardToList(bool pruneLevelItems, int rewardID, long count, int playerLevel, IList<InventoryEntity> list){
			// An item ID not found in the static data adds nothing.
			var reward = GameServerState.Instance.getStaticData().getItemByID(rewardID);
			if(reward != null){
				// With pruneLevelItems true, an item of level 5 is dropped for a player of level 3
				// but kept for a player of level 5 or higher.
				if(!pruneLevelItems || reward.getLevel() <= playerLevel){
					list.Add(GameServerState.GetInventoryEntity(reward.getDatabaseID(), count));
				}
			}
		}

		/// <summary>
		/// Each reward entry gets its item ID from getDatabaseID(rng) and its count from getCount,
		/// then goes through addRewardToList, so the result can hold fewer entries than rewards.
		/// </summary>
		public IList<InventoryEntity> internalFindReward(bool pruneLevelItems, RNG rng, int playerLevel){
			IList<InventoryEntity> retVal = GameServerState.GetInventoryEntityList();
			for(int i = 0; i < rewards.Count; ++i){
				addRewardToList(pruneLevelItems, rewards[i].getDatabaseID(rng), rewards[i].getCount(), playerLevel, retVal);
			}
			
			return retVal;
		}

	} //End class RecipeStaticBase
}
