using System;
using UnityEngine;
using UnityCommon.Util;
using Sirenix.OdinInspector;


namespace Game.Shared
{
	/**
	* Locates a point on the curve:
	*
	* y = scale * (x + offset) * x^(exponent-1)
	*
	* offset, exponent, scale are simple integers
	* multiplied by 1000 (3 decimal places)
	*
	* x = level of dungeon
	*/
	public class XPTable : ScriptableObject, DatabaseIDHolder
	{
		private static string STATIC_ID_KEY = "staticId";
		private static string OFFSET_KEY = "offset";
		private static string EXPONENT_KEY = "exponent";
		private static string BASE_KEY = "base";
		private static string SCALE_KEY = "scale";
		private static string OVERRIDE_KEY = "override";

		// f(0) = 0
		[SerializeField, HideInInspector]
		private int offset;

		// h = 0 - no x^h multiplier - just a normal
		// algebraic scale multiplier
		// h = 1000 - basic linear equation
		// h = 1500 - slight bump to hastening the slope
		[SerializeField, HideInInspector]
		private int exponent;

		// this just scales the whole thing up and/or down
		[SerializeField, HideInInspector]
		private int scale;

		// this defaults to 1, which means it doesn't
		// affect the output of the function. setting it
		// greater than 1 exponentiates it, making values
		// larger with increasing x
		[SerializeField, HideInInspector]
		private int exponentBase;

		[ShowInInspector, PropertyOrder(-1)]
		public int databaseId;

		[SerializeField, Tooltip("Make sure you have a value * 1000"), ShowInInspector, PropertyOrder(-5)]
		private LevelLookup overrideValues = new LevelLookup();

		[System.Serializable]
		private class LevelLookup : UDictionary<int, int>
		{}

		/// <summary>
		/// Defaults are in ×1000 units: offset 1.0, exponent 1.5, scale 1000, base 1.0.
		/// </summary>
		public XPTable()
		{
			offset = 1000;
			exponent = 1500;
			scale = 1000000;
			exponentBase = 1000;
		}

		public static XPTable Create(int dataFormat, javax.json.JsonObject obj)
		{
			var table = CreateInstance<XPTable>();
			table.fromJson(dataFormat, obj);
			return table;
		}

		public int getDatabaseID()
		{
			return databaseId;
		}

		public void setDatabaseID(int id)
		{
			databaseId = id;
		}
			
		/// <summary>
		/// A per-level override takes precedence over the curve and is stored ×1000, so 2500
		/// returns 2.5.
		/// </summary>
		public double tableValue(int level)
		{
			// Hack to allow addive inheritance overrides for Player XP
			// Sometimes we don't want the XP curve covering a large non-appropriate range of levels
			if ((overrideValues != null) && overrideValues.ContainsKey(level))
			{
				return overrideValues[level] / 1000.0;
			}
				
			// With the defaults at level 4: 1000 * (4 + 1) * 4^0.5 * 1^4 = 10000. Level 0 gives 0,
			// because Pow(0, 0.5) is 0.
			return scale / 1000.0 * (level + offset / 1000.0) * Math.Pow(level, exponent / 1000.0 - 1.0) * (Math.Pow(exponentBase / 1000.0, level));
		}

		public int tableInt(int level)
		{
			// A tiny bias is added before truncation, so a result that falls just below a whole
			// number through Pow rounding still counts as that whole number.
			return (int) (tableValue(level) + 1.4901161193847656e-08);
		}

		public long tableLong(int level)
		{
			return (long) (tableValue(level) + 1.4901161193847656e-08);
		}

		/// <summary>
		/// Sums levels from starting up to level - 1. Level 3 gives tableInt(1) + tableInt(2), and
		/// the result is 0 when level &lt;= starting.
		/// </summary>
		public int tableIntSum(int level, int starting = 1)
		{
			int result = 0;
			for(int i = starting; i < level; i++)
			{
				result += tableInt(i);
			}
			return result;
		}

		public int tableValueAsPercent(int level)
		{
			// Rounds half up to a whole percent, so 0.125 becomes 13.
			return (int)(0.5 + tableValue(level) * 100.0);
		}

		/// <summary>
		/// The same curve as tableValue, but for fractional levels, and overrides are never
		/// consulted.
		/// </summary>
		public double tableDouble(double level)
		{
			return scale / 1000.0 * (level + offset / 1000.0) * Math.Pow(level, exponent / 1000.0 - 1.0) * (Math.Pow(exponentBase / 1000.0, level));
		}

		public void fromJson(int dataFormat, javax.json.JsonObject json)
		{
			setDatabaseID(json.getInt(STATIC_ID_KEY));

			offset = json.getInt(OFFSET_KEY);
			exponent = json.getInt(EXPONENT_KEY);
			// Base is optional. When it is absent it is 1000, meaning 1.0, so there is no
			// exponential growth.
			if (json.containsKey(BASE_KEY))
				exponentBase = json.getInt(BASE_KEY);
			else
				exponentBase = 1000;
			scale = json.getInt(SCALE_KEY);
			
			// When the key is absent, the overrides already held are left unchanged.
			if (json.containsKey(OVERRIDE_KEY))
			{
				var arr = json.getJsonArray(OVERRIDE_KEY);
				overrideValues = jsonArrayToList(arr);
			}
		}

		public javax.json.JsonObject toJson()
		{
			javax.json.JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();

			builder.add(STATIC_ID_KEY, getDatabaseID());

			builder.add(OFFSET_KEY, offset);
			builder.add(EXPONENT_KEY, exponent);
			builder.add(BASE_KEY, exponentBase);
			builder.add(SCALE_KEY, scale);
			
			// Overrides are written only when there are any, each one as a [level, value] pair.
			if ((overrideValues != null) && (overrideValues.Count > 0))
				builder.add(OVERRIDE_KEY, listToJsonArray(overrideValues));

			return builder.build();
		}

		private static javax.json.JsonArray listToJsonArray(LevelLookup list)
		{
			javax.json.JsonArrayBuilder builder = GameServerStateBase.getJsonFactory().createArrayBuilder();
			
			foreach(int k in list.Keys)
			{
				var contents = GameServerStateBase.getJsonFactory().createArrayBuilder();
				contents.add(k);
				contents.add(list[k]);
				builder.add(contents);
			}
			
			return builder.build();
		}

		private static LevelLookup jsonArrayToList(javax.json.JsonArray contents)
		{
			LevelLookup output = new LevelLookup();
			
			for (int i = 0; i < contents.size(); i++)
			{
				var nextArr = contents.getJsonArray(i);
				// If a level appears twice, the later pair wins.
				output[nextArr.getInt(0)] = nextArr.getInt(1);
			}
			
			return output;
		}
	}
}
