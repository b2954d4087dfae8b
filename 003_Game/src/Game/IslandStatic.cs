using System.Collections.Generic;
using Game.Shared;
using UnityEngine;
using UnityCommon;
using Sirenix.OdinInspector;
using javax.json;

#if UNITY_EDITOR
using AdvancedInspector;
#endif

namespace Game
{
	[DataBindable]
	public class IslandStatic : IslandStaticBase
	{
		protected Dictionary<int, string> entityMidiMap = null;
		[ShowInInspector]
		public List<EntityType> placableTypes;
		[ShowInInspector]
		public List<MonsterStatic> monsterSort;

		
		public IslandStatic()
		{

		}

		public override void fromJson(int dataFormat, JsonObject obj)
		{
			base.fromJson(dataFormat, obj);
		}
	}

}
