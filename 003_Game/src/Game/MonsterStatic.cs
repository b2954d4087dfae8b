using System;
using System.Collections.Generic;
using Game.Shared;
using UnityEngine;
using UnityCommon;
using Sirenix.OdinInspector;
using AdvancedInspector;
using javax.json;

#if UNITY_EDITOR
using System.Linq;
#endif


namespace Game
{

	[DataBindable]
	[AdvancedInspector.AdvancedInspector(ShowScript=false)]
	public class MonsterStatic : MonsterStaticBase
	{
		[Inspect(Priority = 100), Group("Audio / Visual")]
		public AlphaSprite Egg;



		public MonsterStatic()
		{

		}

		public override void fromJson(int dataFormat, JsonObject obj)
		{
			base.fromJson(dataFormat, obj);
		}

		public List<MonsterGene> getSortedGenes()
		{
			List<MonsterGene> sortedGenes = new List<MonsterGene>();

			IList<MonsterGene> geneSortOrder = GameServerState.Instance.getStaticData().monsterGeneList();

			foreach( MonsterGene gene in geneSortOrder )
			{
				if( getGenes().Contains( gene ) )
				{
					sortedGenes.Add( gene );
				}
			}

			return sortedGenes;
		}

		public string getDescription( int islandId )
		{
			string description = null;
			if( islandId != -1 )
			{
				MonsterIslandDataStatic monsterIslandData = getMonsterIslandData( islandId );
				if( monsterIslandData != null )
				{
					description = monsterIslandData.DescriptionId;
				}
			}

			return description == null ? getDescription() : description;
		}

		public bool isValidIsland( int islandId )
		{
			return getMonsterIslandData( islandId ) != null;
		}
	}

}
