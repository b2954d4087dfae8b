/*
 * Blade entry for one crafting recipe in a recipe list. Init shows the recipe's first reward,
 * builds a craft-queue command for the list's target with the best offer applied, adds a time
 * widget for that command's craft time, locks the entry by player level and returns the command.
 * Drag events on the object sprite are forwarded as recipe events and as show and hide requests
 * for recipe info. Update keeps the sprite's collider off while the entry is not visible, and
 * SetMonsterWants marks the entry when a monster's active order asks for its product.
 */
using UnityEngine;
#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

using System;
using System.Collections.Generic;

using Game;
using Game.Shared;
using Game.Shared.Command;

public class BladeEntryRecipe : BladeEntryScript
{
    public delegate void ShowInfoEvent(int recipeId);
    public delegate void HideInfoEvent();
    public delegate void RecipeGrabbedDelegate(BladeEntryRecipe bladeEntry);
    public delegate void RecipeDroppedDelegate(BladeEntryRecipe bladeEntry);
    public delegate void RecipeDraggedDelegate(BladeEntryRecipe bladeEntry);

    public event ShowInfoEvent ShowInfo;
    public event HideInfoEvent HideInfo;
    public event RecipeGrabbedDelegate RecipeGrabbed;
    public event RecipeDroppedDelegate RecipeDropped;
    public event RecipeDraggedDelegate RecipeDragged;

    public GameObject timeWidgetBasePrefab;
    public GameObject timeWidgetReducedPrefab;
    FactoryTimeWidgetBase timeWidget;
    public GameObject timeWidgetRoot;
    public GameObject recipeInfoPrefab;
    public UI2DSprite timeSprite;
    public UITexture timeBacking;
    public UIDragScrollView dragScrollView;
    public QuantityWidget quantityWidget;

    RecipeStatic recipeStatic;
    public RecipeStatic RecipeStatic
    {
        get { return recipeStatic; }
    }
    GameObject recipeInfoPopup;

    /// <summary>
    /// Current lock state; SetLocked compares against it, and Update and SetMonsterWants read it.
    /// </summary>
    bool locked;

    /// <summary>
    /// Set on the first drag move and cleared on drop, so HideInfo is raised at most once per drag.
    /// </summary>
    bool dragging;
    DraggableUIElement draggableUIElement;
    public DraggableUIElement DraggableUIElement
    {
        get { return draggableUIElement; }
    }

    public GameObject monsterWants;
    public GameObject monsterBonus;

    protected override void Awake()
    {
        base.Awake();
        this.draggableUIElement = objectSprite.GetComponent<DraggableUIElement>();
    }

    public virtual ServerCommand Init(RecipeListScript parent, RecipeStatic recipeStatic)
    {
        this.recipeStatic = recipeStatic;
        base.name = recipeStatic.name;
        // Reward index 0 supplies both the quantity and the icon, so a recipe needs at least one
        // reward.
        quantityWidget.SetQuantity((int)recipeStatic.getRewards()[0].getCount());

        EntityStatic recipeEntity = recipeStatic.getRewards()[0].getStaticData();
        parentPanel = parent.panel;
        objectSprite.load(recipeEntity.IconRef);

        GameCraftQueueAdd craftAdd = GameServerState.Instance.craftQueueAdd(parent.target.InstanceItem, recipeStatic);
        Offer bestOffer = GameServerState.Instance.findBestOffer(craftAdd, false);
        GameServerState.Instance.applyOffer(craftAdd, bestOffer);
        GameObject widgetType = timeWidgetBasePrefab;

        // A non-default best offer selects the reduced-time widget prefab; no offer, or the
        // default offer, keeps the base prefab.
        if (bestOffer != null)
        {
            if (bestOffer.isDefaultOffer() == false)
                widgetType = timeWidgetReducedPrefab;
        }

        {
            GameObject instance = NGUITools.AddChild(timeWidgetRoot, widgetType);
            this.timeWidget = instance.GetComponent<FactoryTimeWidgetBase>();
            // The craft time comes from the command after the offer was applied.
            timeWidget.Init(recipeStatic, craftAdd.getCraftTime());
        }

        GetComponent<UIDragScrollView>().scrollView = parentPanel.GetComponent<UIScrollView>();
        if (draggableUIElement != null)
        {
            draggableUIElement.ElementGrabbed += ElementGrabbed;
            draggableUIElement.ElementDropped += ElementDropped;
            draggableUIElement.ElementDragged += ElementDragged;
        }
        // Called after the time widget exists, because SetLocked forwards the lock to it.
        SetLocked((GameServerState.Instance.getPlayerLevel() < recipeStatic.getLevel()));

        return craftAdd;
    }

    void ElementGrabbed(object sender, System.EventArgs args)
    {
        if (ShowInfo != null)
            ShowInfo(recipeStatic.getDatabaseID()); 

        if (RecipeGrabbed != null)
            RecipeGrabbed(this);
    }

    void ElementDropped(object sender, System.EventArgs args)
    {
        if (HideInfo != null)
            HideInfo(); 

        if (RecipeDropped != null)
            RecipeDropped(this);

        dragging = false;
    }

    void ElementDragged(DraggableUIElement.ElementDraggedArgs args)
    {
        // Info hides only on the first drag step that actually moves; a zero delta leaves it open.
        if (HideInfo != null && dragging == false && args.deltaDrag != Vector2.zero)
            HideInfo(); 

        dragging = true;

        if (RecipeDragged != null)
            RecipeDragged(this);
    }

    /// <summary>
    /// Turns the collider off while the widget is not visible and back on once it is visible again,
    /// but never while the entry is locked.
    /// </summary>
    void Update()
    {
        if(objectSprite.GetComponent<BoxCollider>().enabled && !GetComponent<UIWidget>().isVisible)
            objectSprite.GetComponent<BoxCollider>().enabled = false;
        else if(!objectSprite.GetComponent<BoxCollider>().enabled && GetComponent<UIWidget>().isVisible && !locked)
            objectSprite.GetComponent<BoxCollider>().enabled = true;
    }

    /// <summary>
    /// Does nothing while locked. Scans each monster's UI order that is active at the server time
    /// for a MONSTER_FEED_ORDER goal whose value equals the product's database id. A match marks
    /// the entry wanted; if that monster is a favourite, the scan stops early because the result
    /// can no longer change.
    /// </summary>
    public void SetMonsterWants(List<Monster> monsters, EntityStatic constructor, EntityStatic recipeEntity)
    {
        if (locked)
            return;

        bool wanted = false;
        bool favorite = false;
        for (int i = 0; i < monsters.Count; ++i)
        {
            WorldEntity node = monsters[i];
            Quest dialogState = GameServerState.Instance.getUIOrder(node);

            if (dialogState != null && dialogState.timer.isActiveAt(GameServerState.Instance.getTime()))
            {
                for (int j = 0; j < dialogState.getStaticQuest().goals.Count; ++j)
                {
                    Game.Shared.QuestGoalBase goal = dialogState.getStaticQuest().goals.get(j);
                    if (goal.eventName.Equals(Game.Shared.QuestEventName.MONSTER_FEED_ORDER))
                    {
                        if (recipeEntity.getDatabaseID() == (int)goal.value)
                        {
                            wanted = true;
                            if (node is Monster && (node as Monster).getFavorite())
                                favorite = true;

                            break;
                        }
                    }
                }
            }
            if (favorite)
                break;
        }

        // With no favourite and the bonus marker hidden, the wants marker follows wanted;
        // otherwise the bonus marker follows favourite. Neither marker changes when monsterBonus
        // is unset.
        if (monsterBonus != null)
        {
            if (!favorite && !monsterBonus.activeInHierarchy)                 
                monsterWants.SetActive(wanted);
           
            else
                monsterBonus.SetActive(favorite);
        }      
    }

    /// <summary>
    /// Applies the same additive tint as the entity entry (minus 0.5 on RGB when locking, plus 0.5
    /// when unlocking), but only on a real state change, so repeated calls never darken the entry
    /// further.
    /// </summary>
    void SetLocked(bool locked)
    {
        if (locked != this.locked)
        {
            Color tintColor = new Color(0.5f, 0.5f, 0.5f, 0);
            if (locked)
                tintColor *= -1;

            frame.color += tintColor;
            backing.color += tintColor;
            objectSprite.color += tintColor;
            // The bool cast uses Unity's existence check on the widget.
            if((bool)timeWidget)
                timeWidget.SetLocked(locked);
            objectSprite.GetComponent<BoxCollider>().enabled = !locked;

            this.locked = locked;
        }
    }
}
