/*
 * Inventory entry that holds its static entity through a database-id reference: the id is stored
 * directly, and the static object is read from the reference's Object. The id constructor sets the
 * id first and then adds the count through internalAddCount.
 */
using System;
using Game.Shared;
using UnityEngine;
using Sirenix.OdinInspector;

namespace Game
{
	[Serializable]
	public class InventoryEntity : InventoryEntityBase
	{
		[SerializeField]
		[AdvancedInspector.Inspect]
		[ShowInInspector]
		[HorizontalGroup]
		[LabelWidth(60)]
		[PropertyOrder(-1)]
		EntityStaticDbRef entity = new EntityStaticDbRef(0);

		public InventoryEntity() {}

		public InventoryEntity(int staticItemId, long newCount)
		{
			entity.Id = staticItemId;
			internalAddCount( newCount );
		}

		public override EntityStatic getStaticData()
		{
			return staticData;
		}

		public override int getDatabaseID()
		{
			return entity.Id;
		}

		public override void setDatabaseID( int databaseId )
		{
			entity.Id = databaseId;
		}

		public EntityStatic staticData
		{
			get
			{
				return entity.Object;
			}
			private set
			{
				entity.Object = value;
			}
		}

		public override string ToString()
		{
			// Returns "NULL" when there is no reference, otherwise "Get <count> <name>".
			if( entity == null || entity.IsNull )
			{
				return "NULL";
			}
			return string.Format( "Get {0} {1}", getCount(), entity.Object.name );
		}
	}
}
