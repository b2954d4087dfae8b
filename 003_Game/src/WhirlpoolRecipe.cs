/*
 * Shows one two-ingredient recipe in a menu and lets the player brew it on a target entity. Init
 * fills the result icon and one grid row per ingredient, then builds a pair-craft command once and
 * shows the brew button only if the server state accepts that command at that moment. Brew reuses
 * the same command: it applies the best offer found for it and checks validity again. Only then
 * does it execute the command, close the menu and clear the grid's selection if that selection is
 * the target.
 */
using Game;
using Game.Shared.Command;
using UnityEngine;

public class WhirlpoolRecipe : MonoBehaviour 
{
    public class BrewRecipeArgs : System.EventArgs
    {
        public RecipeStatic RecipeStatic;
        public EntityStatic Entity1;
        public EntityStatic Entity2;
    }

    public delegate void BrewRecipeDelegate(BrewRecipeArgs args);
    public event BrewRecipeDelegate BrewRecipe;

    public GameObject recipeComponentPrefab;
    public UI2DSprite resultSprite;
    public UIGrid componentGrid;
    public UIButton brewButton;

    private RecipeStatic recipeStatic;
    private GameCraftQueueAddPair craftCommand;
    private UIGameEntity target;

    public void Init(RecipeStatic recipeStatic, UIGameEntity target)
    {
        this.recipeStatic = recipeStatic;
        this.target = target;

        var rewards = recipeStatic.getRewards();
        // Only the first reward supplies the result icon; with no rewards the sprite keeps
        // whatever it already showed.
        if (recipeStatic.getRewards().Count > 0)
        {
            resultSprite.load(rewards[0].getStaticData().IconRef);
        }

        var components = recipeStatic.getRequirements();
        // A count other than two is only logged; the loop below still builds one row per
        // requirement.
        if (components.Count != 2)
        {
            Debug.Log("ERROR Recipe " + recipeStatic.getName() + ": Incorrect number of components.");
        }
        for (int i = 0; i < components.Count; i++)
        {
            var newObj = NGUITools.AddChild(componentGrid.gameObject, recipeComponentPrefab);
            var uiComponent = newObj.GetComponent<WhirlpoolRecipeComponent>();
            uiComponent.Init(components[i].getStaticData());
            // The plus sign goes after every row except the last, so two ingredients read as "A +
            // B".
            uiComponent.ShowPlus(i != (components.Count - 1));
        }

        craftCommand = GameServerState.Instance.craftQueueAddPair(target.InstanceItem, components[0].getStaticData(), components[1].getStaticData());
        // Button visibility is decided once, here, from the command as built. Nothing in this
        // class re-evaluates it later.
        brewButton.gameObject.SetActive(GameServerState.Instance.isValidCommand(craftCommand, false));

        // Runs after all rows are added so the grid lays out the new children together.
        componentGrid.Reposition();
    }

    public void Brew() 
    {
        if (craftCommand != null)
        {
            var offer = GameServerState.Instance.findBestOffer(craftCommand, false);
            GameServerState.Instance.applyOffer(craftCommand, offer);
            // Validity is checked after the offer is applied, so the command runs only if it is
            // still valid with that offer in place.
            if (GameServerState.Instance.isValidCommand(craftCommand, false))
            {
                GameServerState.Instance.commandExecute(craftCommand);
                UIManager.Instance.PopMenu();            

                // Deselects only when the grid's current selection is this same target, leaving
                // any other selection alone.
                if (target.Grid.SelectedEntity == target)
                {
                    target.Grid.DeselectEntity();
                }
            }
        }
    }
}
