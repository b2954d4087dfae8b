/*
 * Drives a constructor structure's recipe menu. It links the recipe list to the crafting queue,
 * chooses between the category tabs and the category widget, and animates in and out with alpha
 * and scale tweens. Dragging a recipe enables the drop zone collider and dropping it disables it
 * again. Queue results such as a queued item or missing materials flow back to the recipe list.
 * Awake initialises both tabs and hooks their selection before Init picks the starting category.
 */
using UnityEngine;
using Game;
using Game.Shared;
using System.Collections.Generic;

public class MenuConstructorScript : MenuStructureScript
{
    private const int TAB_FORWARD_DEPTH = 30;
    private const int TAB_BACKWARD_DEPTH = 20;

    public GameObject recipeTabPrefab;
    public ConstructorQueueScript queueScript;
    public RecipeListScript recipeList;
    public Transform reparentTarget;
    public RecipeRequirementFrameScript requirementFrame;
    public CategoryWidgetScript categoryWidget;
    public UIDropZone dropZone;
    public UILabel structureLevelLabel;
    public TweenAlpha alphaTween;
    public TweenScale scaleTween;

    public CategoryTab itemTab;
    public CategoryTab decorationTab;

    private GameObject fadeSprite;

    private List<EntityType> placableTypes;
    private EntityType activeCategory;

    protected override void Awake()
    {
        base.Awake();

        itemTab.Init();
        decorationTab.Init();

        itemTab.CategorySelected += CategoryTab_CategorySelected;
        decorationTab.CategorySelected += CategoryTab_CategorySelected;
    }

    /// <summary>
    /// The target is assigned before dropZone.Init and base.Init, which focuses the camera on it
    /// and queues its context.
    /// </summary>
    public void Init(UIStructureConstructor entity)
    {
        target = entity;
        dropZone.Init(target, false);
        base.Init();

        recipeList.reparentTarget = reparentTarget;
        queueScript.Init(entity);

        recipeList.Init(entity, EntityType.GENERIC);
        recipeList.RecipeDropped += queueScript.ElementDropped;
        recipeList.RecipeDropped += recipeList_ElementDropped;
        recipeList.RecipeGrabbed += queueScript.ElementGrabbed;
        recipeList.RecipeGrabbed += recipeList_ElementGrabbed;

        queueScript.CraftItemQueued += recipeList.CraftItemQueued;
        queueScript.CraftItemQueueFailed += recipeList.ShowMissingMaterialsPrompt;

        ScaleToScreen();

        //tween
        scaleTween.to = transform.localScale;

        alphaTween.PlayForward();
        scaleTween.PlayForward();

        // The recipe list's keys decide the layout. With exactly one entity type, the category
        // widget is used and both tabs are hidden. With more, the first key picks the starting
        // tab. With none, no category is selected and both tabs are disabled.
        placableTypes = new List<EntityType>(recipeList.RecipeLists.Keys);
        if (placableTypes.Count == 1) {
            categoryWidget.Init(new List<EntityType>(recipeList.RecipeLists.Keys));
            CategoryTab_CategorySelected(placableTypes[0]);
            itemTab.gameObject.SetActive(false);
            decorationTab.gameObject.SetActive(false);
        } else {
            categoryWidget.gameObject.SetActive(false);

            //activate whichever tab we find first
            if (placableTypes.Count > 0) {
                EntityType toggle = placableTypes[0];

                // Only the tab whose entity type matches the first key starts active.
                itemTab.ToggleComponent.startsActive = toggle == itemTab.entityType;
                decorationTab.ToggleComponent.startsActive = toggle == decorationTab.entityType;

                CategoryTab_CategorySelected(toggle);
            }

            SetTabEnabled(itemTab, placableTypes.Contains(EntityType.GENERIC));
            SetTabEnabled(decorationTab,  placableTypes.Contains(EntityType.DECORATION));
        }

        structureLevelLabel.text = entity.InstanceItem.getLevel().ToString();
    }

    private void SetTabEnabled(CategoryTab tabRoot, bool enabled)
    {
        tabRoot.SetEnabled(enabled);
    }

    public override void Pop()
    {
        base.Pop();

        // The menu reports it is ready to pop only when the fade-out alpha tween finishes.
        EventDelegate.Add(alphaTween.onFinished, MenuReadyToPop);

        alphaTween.PlayReverse();
        scaleTween.PlayReverse();
    }

    private void categoryWidget_CategoryChanged(CategoryWidgetScript.CategoryChangedArgs e)
    {
        recipeList.SetCategory(e.EntityType);
    }

    public void SpeedUp()
    {
        target.ConfirmSpeedUp();
    }

    private void recipeList_ElementGrabbed(BladeEntryRecipe entry)
    {
        // The drop zone collider is enabled only while a recipe is being dragged.
        dropZone.Collider.enabled = true;
    }

    private void recipeList_ElementDropped(BladeEntryRecipe entry)
    {
        dropZone.Collider.enabled = false;
    }

    private void CategoryTab_CategorySelected(EntityType entityType)
    {
        activeCategory = entityType;
        recipeList.SetCategory(entityType);
    }
}
