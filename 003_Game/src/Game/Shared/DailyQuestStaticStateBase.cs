/*
 * Holds daily quest tuning values in a ScriptableObject. The format-only constructor fills in
 * built-in defaults. The JSON constructor takes each key when it is present and otherwise uses the
 * same default, so older data with missing keys still sets every field. toJson writes the values
 * back, with excluded items reduced to bare ids and events written as their integer values.
 */
namespace Game.Shared
{
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using javax.json;
using UnityEngine;

using Localization;

public class DailyQuestStaticStateBase : ScriptableObject
{
	protected const string DAILY_UNLOCK_KEY = "daily_unlock_level";
	protected const string MIN_ITEM_LEVEL_KEY = "min_item_level";
	protected const string MAX_DAILY_QUESTS_KEY = "max_daily_quests";
	protected const string COIN_FILTER_WEIGHT_KEY = "coin_filter_weight";
	protected const string COST_DIAMOND_THRESHOLD_KEY = "cost_diamond_threshold";
	protected const string REPLACEMENT_REQUIREMENT_KEY = "replacement_requirement";
	protected const string EXCLUDED_ITEMS_KEY = "excluded_items";
	protected const string EVENTS_KEY = "events";
	protected const string DESCRIPTIONS_KEY = "descriptions";
	protected const string DAILY_QUEST_TITLE_KEY = "daily_quest_title";

	[ShowInInspector]
	[QUANEROKey( typeof( string ) )]
	public string dailyQuestTitle;

	[ShowInInspector]
	public int dailyUnlockLevel;

	[ShowInInspector]
	public int minItemLevel;

	[ShowInInspector]
	public int maxDailyQuests;

	[ShowInInspector]
	public int coinFilterWeight;

	[ShowInInspector]
	public int costDiamondThreshold;

	[ShowInInspector]
	public List<EntityStaticDbRef> excludedItems;

	[ShowInInspector]
	public List<InventoryEntity> replacementRequirements;

	/// <summary>
	/// The initializer creates this list, so both constructors append to an already empty list
	/// rather than assigning a new one.
	/// </summary>
	[ShowInInspector]
	public List<QuestEventName> events = new List<QuestEventName>();

	[ShowInInspector]
	[QUANEROKey( typeof( string ) )]
	public List<string> descriptions = new List<string>();

	public DailyQuestStaticStateBase( int dataFormat )
	{
		dailyUnlockLevel = 4;
		minItemLevel = 2;
		maxDailyQuests = 3;
		coinFilterWeight = 5;
		costDiamondThreshold = 25;
		replacementRequirements = new List<InventoryEntity>();
		excludedItems = new List<EntityStaticDbRef>();

		// The default descriptions follow the same order as the default events.
		events.Add(QuestEventName.CRAFT_ITEM);
		events.Add(QuestEventName.MARKET_AD_SELL);
		descriptions.Add("CRAFT_ITEM_QUEST_OBJECTIVE_DESCRIPTION");
		descriptions.Add("MARKET_AD_SELL_QUEST_OBJECTIVE_DESCRIPTION");

		dailyQuestTitle = "DAILY_GOAL";
	}

	public DailyQuestStaticStateBase( int dataFormat, JsonObject obj )
	{
		if ( obj.containsKey( DAILY_UNLOCK_KEY ) )
		{
			dailyUnlockLevel = obj.getInt( DAILY_UNLOCK_KEY );
		} else {
			dailyUnlockLevel = 4;
		}

		if ( obj.containsKey( MIN_ITEM_LEVEL_KEY ) )
		{
			minItemLevel = obj.getInt( MIN_ITEM_LEVEL_KEY );
		} else {
			minItemLevel = 2;
		}

		if ( obj.containsKey( MAX_DAILY_QUESTS_KEY ) )
		{
			maxDailyQuests = obj.getInt( MAX_DAILY_QUESTS_KEY );
		} else {
			maxDailyQuests = 3;
		}

		if ( obj.containsKey( COIN_FILTER_WEIGHT_KEY ) )
		{
			coinFilterWeight = obj.getInt( COIN_FILTER_WEIGHT_KEY );
		} else {
			coinFilterWeight = 5;
		}

		if ( obj.containsKey( COST_DIAMOND_THRESHOLD_KEY ) )
		{
			costDiamondThreshold = obj.getInt( COST_DIAMOND_THRESHOLD_KEY );
		} else {
			costDiamondThreshold = 25;
		}

		if ( obj.containsKey( REPLACEMENT_REQUIREMENT_KEY ) )
		{
			replacementRequirements = InventoryEntity.jsonArrayToList( dataFormat, obj.getJsonArray( REPLACEMENT_REQUIREMENT_KEY ) );
		} else {
			replacementRequirements = new List<InventoryEntity>();
			replacementRequirements.Add( new InventoryEntity( 4, 1000 ) );
		}

		// When an events or descriptions array is present it replaces the defaults entirely, even
		// if the array is empty.
		if ( obj.containsKey( EVENTS_KEY ) )
		{
			JsonArray ja = obj.getJsonArray( EVENTS_KEY );
			for ( int i = 0; i < ja.size(); i++ )
			{
				// Events are read as their integer enum values, matching the int cast used in
				// toJson.
				events.Add( ( QuestEventName )ja.getJsonNumber( i ).intValue() );
			}
		} else {
			events.Add(QuestEventName.CRAFT_ITEM);
			events.Add(QuestEventName.MARKET_AD_SELL);
		}

		if ( obj.containsKey( DESCRIPTIONS_KEY ) )
		{
			JsonArray _ja = obj.getJsonArray( DESCRIPTIONS_KEY );
			for ( int i = 0; i < _ja.size(); i++ )
			{
				descriptions.Add( _ja.getString(i) );
			}
		} else {
			descriptions.Add("CRAFT_ITEM_QUEST_OBJECTIVE_DESCRIPTION");
			descriptions.Add("MARKET_AD_SELL_QUEST_OBJECTIVE_DESCRIPTION");
		}

		excludedItems = new List<EntityStaticDbRef>();
		if ( obj.containsKey( EXCLUDED_ITEMS_KEY ) )
		{
			excludedItems = new List<EntityStaticDbRef>();

			JsonArray ja = obj.getJsonArray( EXCLUDED_ITEMS_KEY );
			// Each element is first read as a plain int id. If that throws, the element is parsed
			// as a full entity object with EntityStaticBase.Create, and only its database ID is
			// kept. Since toJson writes ids only, data saved by this class reloads through the
			// first path.
			for ( int i = 0; i < ja.size(); i++ )
			{
				try
				{
					//Current Format
					excludedItems.Add(new EntityStaticDbRef(ja.getInt(i)));
				}
				catch(Exception)
				{
					//Old Format
					excludedItems.Add(new EntityStaticDbRef(EntityStaticBase.Create(dataFormat, ja.getJsonObject(i)).getDatabaseID()));
				}
				
			}
		}

		if ( obj.containsKey( DAILY_QUEST_TITLE_KEY ) )
		{
			dailyQuestTitle = obj.getString( DAILY_QUEST_TITLE_KEY );
		} else {
			dailyQuestTitle = "DAILY_GOAL";
		}
	}

	/// <summary>
	/// Returns the builder without calling build().
	/// </summary>
	public virtual JsonObjectBuilder toJson()
	{
		JsonArrayBuilder eventsBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
		JsonArrayBuilder descriptionsBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
		JsonArrayBuilder excludedIdBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();

		for (int i = 0; i < events.Count; i++)
		{
			eventsBuilder.add( (int)events[i] );
		}

		for(int i = 0; i < descriptions.Count; i++)
		{
			descriptionsBuilder.add(descriptions[i]);
		}

		for(int i = 0; i < excludedItems.Count; i++)
		{
			// Only the stored id is written, so no static data lookup happens while saving.
			excludedIdBuilder.add(excludedItems[i].Id);
		}

		JsonObjectBuilder _jo = GameServerStateBase.getJsonFactory().createObjectBuilder();
		_jo.add( DAILY_UNLOCK_KEY, dailyUnlockLevel );
		_jo.add( MIN_ITEM_LEVEL_KEY, minItemLevel );
		_jo.add( MAX_DAILY_QUESTS_KEY, maxDailyQuests );
		_jo.add( COIN_FILTER_WEIGHT_KEY, coinFilterWeight );
		_jo.add( COST_DIAMOND_THRESHOLD_KEY, costDiamondThreshold );
		_jo.add( REPLACEMENT_REQUIREMENT_KEY, InventoryEntity.listToJsonArray( replacementRequirements ) );
		_jo.add( EVENTS_KEY, eventsBuilder.build() );
		_jo.add( DESCRIPTIONS_KEY, descriptionsBuilder.build() );
		_jo.add( EXCLUDED_ITEMS_KEY, excludedIdBuilder.build() );

		return _jo;
	}
}
}
