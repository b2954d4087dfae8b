/*
 * Stat row showing a level. For obstacles it is the level of the recipe that removes them, and for
 * anything else it is the level in the entity's static data.
 */
using UnityEngine;
using UnityCommon.Singleton;

public class StatUnlockLevel : StatBase
{

    [Sirenix.OdinInspector.ShowInInspectorAttribute]
    public UILabel result;

    public override void Init(UIGameEntity entity)
    {
        if (entity.Type == Game.Shared.EntityType.OBSTACLE)
        {
            // The removal recipe is the first recipe in the entity's book that rewards the
            // structure-destroy entity. Without one, the row stays blank.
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

            if (recipe != null)
            {
                label.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(title) + ":";
                result.text = recipe.getLevel().ToString();
            }
        }
        else
        {
            label.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(title) + ":";
            result.text = entity.EntityStatic.getLevel().ToString();
        }
    }
}
