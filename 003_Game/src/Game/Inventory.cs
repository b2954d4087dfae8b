using System.Collections.Generic;
using Game.Shared;
using UnityEngine;
using javax.json;

#if UNITY_EDITOR
using AdvancedInspector;
#endif

namespace Game
{
	public class Inventory : InventoryBase
	{
	
		public Inventory()
		{
			
		}

		public Inventory(List<InventoryEntity> contents) : base(contents)
		{
		}

		public Inventory(int dataFormat, JsonObject json) : base(dataFormat, json)
		{
		}

		public int calculateSpaceRequired(List<CollectedItem> items, int multiplier)
		{
			int amount = 0;
			for (int j = 0; j < items.Count; j++)
			{
				InventoryEntity reward = items[j].InventoryEntity;
				if(reward.getInventoryVisible())
				{
					if(reward.isStackable())
					{
						long rewardCount = reward.getCount();

						bool hasAlreadyBeenAdded = false;
						for(int k = 0; k < j; k ++)
						{
							if(reward.getDatabaseID() == items[k].InventoryEntity.getDatabaseID())
							{
								hasAlreadyBeenAdded = true;
							}
						}
						for(int k = j+1; k < items.Count; k ++)
						{
							if(reward.getDatabaseID() == items[k].InventoryEntity.getDatabaseID())
							{
								rewardCount += items[k].InventoryEntity.getCount();
							}
						}
						if(!hasAlreadyBeenAdded)
						{
							long curCount = count(reward.getDatabaseID());
							amount += calcIncreasedStackCount(curCount, (long) (curCount+rewardCount*multiplier), reward.getStackCapacity());
						}
					}
					else
					{
						amount += (int) reward.getCount()*multiplier;
					}
				}
			}
			return amount;
		}

	}
}
