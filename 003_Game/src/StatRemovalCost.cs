/*
 * Stat row showing what removing a structure costs, taken from the first requirement of its
 * removal recipe.
 */
using UnityEngine;
using UnityCommon.Singleton;

public class StatRemovalCost : StatBase {

    public UILabel statLabel;
    public UILabel currencyLabel;
    public UI2DSprite currencySprite;

    public override void Init(UIGameEntity entity)
    {
        Game.RecipeStatic recipe = null;

        // The removal recipe is the first one in the entity's recipe book with a reward matching
        // the structure-destroy entity. If none matches, the labels are left untouched.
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
            statLabel.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(title) + ":";
            // Only the first requirement is shown: its icon, its count and its font properties on
            // the count label.
            currencySprite.load(recipe.getRequirements()[0].getStaticData().IconRef);
            currencyLabel.text = recipe.getRequirements()[0].getCount().ToString();
            FontProperties.ApplyProperties(recipe.getRequirements()[0].getStaticData().fontProperties, currencyLabel);
        }
    }
}
