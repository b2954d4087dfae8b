/*
 * Stat row for a structure's removal time. It finds the removal recipe the same way as the cost
 * row, but fills in only the title, and the result label is not written.
 */
using UnityEngine;
using UnityCommon.Singleton;

public class StatRemovalTime : StatBase
{
	[Sirenix.OdinInspector.ShowInInspectorAttribute]
	public UILabel result;

	public override void Init(UIGameEntity entity)
	{
		Game.RecipeStatic recipe = null;

		foreach (Game.Shared.RecipeStaticDbRef entry in ((Game.StructureStatic)entity.EntityStatic).getRecipeBook().getRecipes())
		{
			foreach (Game.InventoryEntity reward in entry.Object.getRewards())
			{
				if (reward.getDatabaseID() == Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureDestroy().getDatabaseID())
				{
					recipe = entry.Object;
					break;
				}
			}

			if (recipe != null)
			{
				break;
			}
		}

		// Without a removal recipe, even the title stays unset.
		if (recipe != null)
		{
			label.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(title) + ":";
		}
	}
}
