/*
 * Per-island monster data that adds a localized description id, which
 * MonsterStatic.getDescription(islandId) prefers over the general description, and an island-data
 * reference hidden from the inspector.
 */
using System;
using Game.Shared;
using AdvancedInspector;
using UnityEngine;
using javax.json; 

namespace Game
{

	[Serializable]
	public class MonsterIslandDataStatic : MonsterIslandDataStaticBase
    {
		[AdvancedInspector.Inspect]
		[SerializeField, SOLVEDEXLocalized]
		public string DescriptionId;

		[HideInInspector]
		public MonsterDataIslandRef IslandMonsterData;

		public MonsterIslandDataStatic() { }

		public MonsterIslandDataStatic( int dataFormat, JsonObject obj ) : base( dataFormat, obj)
		{

		}


	}
}
