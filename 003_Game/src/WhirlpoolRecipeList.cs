/*
 * Lists a whirlpool's recipes over the whirlpool menu. Init creates one recipe entry per recipe in
 * the book, each bound to this menu's target, and Pop closes the list directly through
 * TransitionComplete.
 */
using UnityEngine;
using Game;

public class WhirlpoolRecipeList : MenuScript
{
    #region Editor Variables

    public GameObject whirlpoolRecipePrefab;
    public UIGrid recipeGrid;
    public UIPanel clippingPanel;

    #endregion

    #region Private Variables

    private WhirlpoolMenuScript whirlpoolMenu;

    #endregion

    #region Public Methods

    public void Init(WhirlpoolMenuScript whirlpoolMenu, RecipeBookStatic recipeBook)
    {
        this.whirlpoolMenu = whirlpoolMenu;

        UIPanel parentPanel = GetComponentInParent<UIPanel>();
        if (parentPanel != null)
        {
            // Puts the clipping panel one sorting order above the nearest parent panel so the list
            // draws over it. With no parent panel, the order stays as it was set.
            clippingPanel.sortingOrder = parentPanel.sortingOrder + 1;
        }

        for (int i = 0; i < recipeBook.getRecipes().Count; i++)
        {
            GameObject recipeGO = NGUITools.AddChild(recipeGrid.gameObject, whirlpoolRecipePrefab);
            recipeGO.GetComponent<WhirlpoolRecipe>().Init(recipeBook.getRecipes()[i].Object, target);
        }

        recipeGrid.Reposition();
    }

    public void Close()
    {
        Pop();
    }

    #endregion

    #region MenuScript

    public override void Pop()
    {
        TransitionComplete();
    }

    #endregion
}
