/*
 * Client monster with no members of its own; both constructors pass their arguments straight to
 * the shared base.
 */
using Game.Shared;
using UnityEngine;
using UnityCommon;
using Game.Shared.Command;
using javax.json;

namespace Game
{
	public class Monster : MonsterBase
    {
		public Monster(int databaseId, int instanceID) : base(databaseId, instanceID)
		{
		}
		public Monster(int dataFormat, JsonObject json, int islandID) : base(dataFormat, json, islandID)
		{
		}

	}
}
