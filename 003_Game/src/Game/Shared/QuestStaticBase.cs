/*
 * Holds the static definition of a quest as a Unity ScriptableObject and converts it to and from
 * JSON. Loading takes two passes: init reads the quest's own fields, and then initNext, given the
 * full list of loaded quests, turns the stored follow-up IDs into QuestStatic references. toJson
 * writes the same keys back and stores follow-ups as database IDs, so initNext can resolve them
 * again. The inspector attributes on the fields and properties decide what the Odin editor shows
 * and in which order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Sirenix.OdinInspector;
using OdinExtensions;
using UnityEngine;
using UnityEngine.UI;
using javax.json;
using System;

namespace Game.Shared {

	public class QuestStaticBase : ScriptableObject, DatabaseIDHolder {

		#region "json constants"
		protected const string DATABASE_ID_KEY = "database_id";
		protected const string DATANAME_KEY = "dName";
		protected const string NAME_KEY = "name";
		protected const string DESCRIPTION_KEY = "description";
		protected const string PROPERTIES_KEY = "properties";
		protected const string GOALS_KEY = "goals";
		protected const string NEXT_KEY = "next";
		protected const string REWARDS_KEY = "rewards";
		protected const string GENERIC_DATA_TYPE_KEY = "generic_data_type";
		protected const string END_TIME_KEY = "end_time";
		protected const string START_TIME_KEY = "start_time";
		protected const string ACTIVE_TIME_KEY = "active_time";
		protected const string SORT_PRIORITY_KEY = "sort_priority";
		protected const string OBSOLETE_KEY = "obsolete";
		#endregion

		#region "member variables"
		[SerializeField, HideInInspector]
		protected int databaseId;
		[SerializeField, HideInInspector]
		protected string title;
		[HideInInspector]
		public string description = string.Empty;
		[HideInInspector]
		public long endTime;
		[HideInInspector]
		public long startTime;
		/// <summary>
		/// Bit flags combined into the int field properties; a quest can carry several at once, for
		/// example Initial | Visible = 3.
		/// </summary>
		[FlagsAttribute]
		public enum PropertiesEnum {
										None		= 0,//0
										Initial		= 1 << 0,//1
										Visible 	= 1 << 1,//2
										Disabled 	= 1 << 2,//4
										Passthrough	= 1 << 3 //8
								   };
		/// <summary>
		/// Int copies of the flag values, so callers can test bits through hasProperty without
		/// casting the enum.
		/// </summary>
		public const int PROP_NONE					= (int)PropertiesEnum.None;
		public const int PROP_INITIAL				= (int)PropertiesEnum.Initial;
		public const int PROP_VISIBLE				= (int)PropertiesEnum.Visible;
		public const int PROP_DISABLED				= (int)PropertiesEnum.Disabled;
		public const int PROP_PASSTHROUGH			= (int)PropertiesEnum.Passthrough;

		[HideInInspector]
		public QuestGenericDataType genericDataType;
		[SerializeField, ShowIf("isEditing"), ShowInInspector, LabelText("Active Time"), PropertyOrder(1), Expandable]
		public EventTimer activeTime = new EventTimer();
		[ShowInInspector, PropertyOrder(-3)]
		public bool isObsolete;
				
		[HideInInspector]
		public int properties 								= (int)PropertiesEnum.Visible;
		[HideInInspector]
		public int minVersion 								= 1;
		[ShowInInspector, PropertyOrder(-4)]
		public int sortPriority 							= 9999;
		[ShowInInspector, PropertyOrder(100), ShowIf("isEditing"), Expandable(false)]
		public QuestGoal1 goals								= new QuestGoal1();
		[ShowIf("isEditing"), ShowInInspector]
		public List<InventoryEntity> rewards = new List<InventoryEntity>();
		[ShowIf("isEditing"), ShowInInspector, PropertyOrder(1)]
		public List<AchievementStaticBase> achievementData = new List<AchievementStaticBase>();
		/// <summary>
		/// Filled by initNext rather than init, because resolving follow-up IDs needs every quest
		/// to exist first.
		/// </summary>
		[HideInInspector]
		public QuestStatic[] next 							= new QuestStatic[0];

		#endregion

		protected QuestStaticBase() { }

		/// <summary>
		/// database_id, properties, goals, generic_data_type, end_time, start_time and rewards are
		/// read without a presence check, while name, description, dName, active_time,
		/// sort_priority and obsolete are optional; a quest whose JSON lacks an optional key keeps
		/// its current field value.
		/// </summary>
		protected virtual void init(int dataFormat, JsonObject obj) {
			databaseId = obj.getInt(DATABASE_ID_KEY);
			if (obj.containsKey(NAME_KEY))
				title = obj.getString(NAME_KEY);
			if (obj.containsKey(DESCRIPTION_KEY))
				description = obj.getString(DESCRIPTION_KEY);
			// dName sets the Unity object name, which the Name property and toJson use, while the
			// name key sets the display title.
			if (obj.containsKey(DATANAME_KEY))
				name = obj.getString(DATANAME_KEY);
			properties = obj.getInt(PROPERTIES_KEY);
			goals = new QuestGoal1(obj.getJsonObject(GOALS_KEY));
			genericDataType = (QuestGenericDataType)obj.getInt(GENERIC_DATA_TYPE_KEY);
			// The times are read through getJsonNumber().longValue() so that values beyond the int
			// range are not cut off.
			endTime = obj.getJsonNumber(END_TIME_KEY).longValue();
			startTime = obj.getJsonNumber(START_TIME_KEY).longValue();
			if (obj.containsKey(ACTIVE_TIME_KEY))
				activeTime = new EventTimer(dataFormat, obj.getJsonObject(ACTIVE_TIME_KEY));
			JsonArray r = obj.getJsonArray(REWARDS_KEY);
			for (int i = 0; i < r.size(); i++) {
				JsonObject o = r.getJsonObject(i);
				// Each reward object supplies an item ID and a count; the count is read as an int
				// and widened to long for InventoryEntity.
				rewards.Add(new InventoryEntity(o.getInt("item"), (long)o.getInt("count")));
			}
			if (obj.containsKey(SORT_PRIORITY_KEY))
				sortPriority = obj.getInt(SORT_PRIORITY_KEY);
			if( obj.containsKey(OBSOLETE_KEY) )
				isObsolete = obj.getBoolean(OBSOLETE_KEY);
		}

		/// <summary>
		/// Must run after every QuestStatic is created, because findInList looks each ID up in the
		/// quests list; the next array is rebuilt with one slot per ID in the JSON.
		/// </summary>
		public void initNext(int dataFormat, JsonObject obj, List<QuestStatic> quests) {
			JsonArray arr = obj.getJsonArray(NEXT_KEY);
			this.next = new QuestStatic[arr.size()];
			for (int i = 0; i < arr.size(); i++)
				this.next[i] = GameStaticStateBase.findInList<QuestStatic>(arr.getInt(i), quests);
		}

		/// <summary>
		/// Writes every key that init reads, so its output can be fed back through init and
		/// initNext.
		/// </summary>
		public JsonObject toJson() {
			JsonObjectBuilder b = GameServerStateBase.getJsonFactory().createObjectBuilder();
			b.add(DATABASE_ID_KEY, databaseId);
			if (title != null)
				b.add(NAME_KEY, title);
			// The Unity object name is written only when it is non-empty, while title and
			// description are written whenever they are non-null.
			if ((name != null) && !name.Equals(string.Empty))
					b.add(DATANAME_KEY, name);
			if (description != null)
				b.add(DESCRIPTION_KEY, description);
			b.add(PROPERTIES_KEY, properties);
			b.add(GOALS_KEY, goals.toJson());
			b.add(GENERIC_DATA_TYPE_KEY, (int)genericDataType);
			// active_time is always written, even though init treats the key as optional.
			b.add(ACTIVE_TIME_KEY, activeTime.toJson());
			b.add(END_TIME_KEY, endTime);
			b.add(START_TIME_KEY, startTime);
			b.add(SORT_PRIORITY_KEY, sortPriority);
			b.add(OBSOLETE_KEY, isObsolete);
			JsonArrayBuilder j = GameServerStateBase.getJsonFactory().createArrayBuilder();
			// Follow-up quests are written as database IDs, not nested objects, which is the form
			// initNext expects.
			foreach (QuestStaticBase q in next)
				j.add(q.getDatabaseID());
			b.add(NEXT_KEY, j.build());
			JsonArrayBuilder a = GameServerStateBase.getJsonFactory().createArrayBuilder();
			foreach (var ie in rewards)
			{
				var ia = GameServerStateBase.getJsonFactory().createObjectBuilder();
				ia.add("item", ie.getDatabaseID());
				ia.add("count", ie.getCount());
				a.add(ia.build());
			}
			b.add(REWARDS_KEY, a.build());

			return b.build();
		}

		#region "IComparable"

		/// <summary>
		/// Returns 0 only when obj is this same object, 1 for any other QuestStaticBase, and -1 for
		/// null or any other type.
		/// </summary>
		public int CompareTo(object obj) {
			QuestStaticBase other = obj as QuestStaticBase;
			if (other != null) {
				if (other == this)
					return 0;
				else
					return 1;
			}
			return -1;
		}

		#endregion

		#region "DatabaseIDHolder"
		public int getDatabaseID() {
			return this.databaseId;
		}

		public void setDatabaseID(int id) {
			this.databaseId = id;
		}
		#endregion

		#region "constants"

		[ShowInInspector, HorizontalGroup(64, 0, 0, -10), LabelWidth(24)]
		public int ID {
			get {
				return databaseId;
			}
		}

		[ShowInInspector, PropertyOrder(-10), LabelWidth(48), HorizontalGroup(0, 0, 0, -10)]
		public string Name {
			get {
				return name;
			}
			set
			{
				// An empty or null name is replaced by the literal "EMPTY NAME".
				if( value == null || value.Length == 0 )
				{
			   		name = "EMPTY NAME";
				}
				else
				{
			    	name = value;
				}
			}
		}

		[ShowInInspector]
		[PropertyOrder(-9)]
		[DataBindingName]
		[Localization.QUANEROKey(typeof(String))]
		public string Title {
			get {
				// The getter falls back to the object name when title is empty and stores that
				// name in title, so later reads return it even if the name changes.
				if( title == null || title.Length == 0 )
					title = name;
				return title;
			}
			set {
				if( value == null || value.Length == 0 )
				{
					title = "EMPTY NAME";
				}
				else
				{
					title = value;
				}
			}
		}

		public string Description {
			get {
				return description;
			}
			set {
				description = value;
			}
		}

		public long EndTime {
			get {
				return this.endTime;
			}
			set {
				this.endTime = value;
			}
		}

		public long StartTime {
			get {
				return this.startTime;
			}
			set {
				this.startTime = value;
			}
		}

		/// <summary>
		/// True only if every bit of property is set; with properties = 3, hasProperty(2) is true,
		/// hasProperty(6) is false, and hasProperty(0) is always true.
		/// </summary>
		public bool hasProperty( int property )
		{
			if( (properties & property) == property ) {
				return true;
			}
			return false;
		}

		[ShowInInspector, PropertyOrder(-5), EnumToggleButtons]
		public PropertiesEnum Properties
		{
			get {
				// Converts the stored int into its flag names with format "g" and parses them back
				// to the enum; a value with no named bits, such as 16, comes back as its number.
				var val = Enum.Format( typeof(PropertiesEnum), properties, "g" );
				return (PropertiesEnum)Enum.Parse( typeof(PropertiesEnum), val );
			}
			set {
				this.properties = (int)value;
			}
		}

		#endregion

		public override string ToString()
		{
			// Falls back to the Unity object name when the title is empty, or when the name is
			// non-null and the title is still "New Quest".
			if( string.IsNullOrEmpty( Title ) || (name != null && Title.Equals( "New Quest" ) ) )
				return name;
			return Title;
		}
	}
}
