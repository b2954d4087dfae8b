/*
 * Decoration made either from a database id and instance id, or from JSON with an island id.
 */
using javax.json;
using UnityEngine;
using Game.Shared;

namespace Game
{
	public class Decoration : DecorationBase
	{
		public Decoration(int databaseId, int instanceID) : base(databaseId, instanceID) {}

		public Decoration(int dataFormat, JsonObject json, int islandID) : base(dataFormat, json, islandID) {}
	}
}
