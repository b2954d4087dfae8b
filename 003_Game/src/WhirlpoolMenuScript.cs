/*
 * Lets the player pick two generic inventory items for a whirlpool structure and brew them. Init
 * starts the Populate coroutine, which fills the grid with draggable entries over several frames
 * and then slides them up one after another. Dropping an entry on the drop zone moves it into the
 * first free drop point, and the brew button appears once every drop point holds an item. Brew
 * reads the items back from the drop points and queues the pair as a craft command. While the menu
 * is open it listens to the context bar so it can open the recipe list, and it unsubscribes on
 * Pop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Shared;
using Game.Shared.Command;

public class WhirlpoolMenuScript : MenuStructureScript
{
    #region Constants
    /// <summary>
    /// Seconds between the start of each entry's rise animation, multiplied by the entry's grid
    /// index.
    /// </summary>
    private const float ENTRY_RELEASE_DEALY = .10f;

    /// <summary>
    /// The menu that lists the whirlpool's recipes.
    /// </summary>
    private const string RECIPE_MENU = "menu_whirlpool_recipes";

    #endregion

    #region Editor Variables

    public GameObject vaultEntryPrefab;
    public UIGrid inventoryGrid;
    public GameObject loadingSpinner;
    public GameObject brewButton;
    public UIDropZone dropZone;

    #endregion

    #region MenuScript Overrides

    public override void Init()
    {
        base.Init();
        brewButton.GetComponent<UIFollowEntity>().Init(target);
        dropZone.Init(target, true);

        // Paired with the removal in Pop.
        UIManager.Instance.hud.contextbar_.ContextButtonClicked += ContextBarScript_ContextButtonClicked;

        StartCoroutine(Populate());
    }

    private IEnumerator Populate()
    {
        Inventory inventory = GameServerState.Instance.getPlayerInventory();
        loadingSpinner.SetActive(true);

        // Cleanup previous Inventory
        while (inventoryGrid.transform.childCount > 0)
        {
            NGUITools.Destroy(inventoryGrid.transform.GetChild(0).gameObject);
        }

        // Populate
        Inventory displayableInventory = inventory.filterType(EntityType.GENERIC);
        displayableInventory = displayableInventory.filterVisible(true);

        foreach (InventoryEntity ie in displayableInventory.getItemList())
        {
            if (ie.getCount() > 0)
            {
                GameObject entryGO = NGUITools.AddChild(inventoryGrid.gameObject, vaultEntryPrefab);
                VaultEntryScript entry = entryGO.GetComponent<VaultEntryScript>();
                entry.Init(ie, false, false);
                entry.SetScrollView(inventoryGrid.transform.parent.GetComponent<UIScrollView>());
                entry.SetDraggable(true);
                entry.DraggableUIElement.reparentTarget = this.transform;

                // Each drop of this entry is handled by dtdp_ItemDropped, which either places the
                // entry in a drop point or sends it back.
                entry.ElementDropped += dtdp_ItemDropped;
            }
            // Yields once per inventory item, skipped ones included, so a long inventory is built
            // over several frames.
            yield return null;
        }

        inventoryGrid.Reposition();
        // Waits a frame after Reposition before the grid positions are used for the animations.
        yield return null;

        loadingSpinner.SetActive(false);

        for(int i = 0; i < inventoryGrid.transform.childCount; i++)
        {
            GameObject child = inventoryGrid.transform.GetChild(i).gameObject;
            child.GetComponent<VaultEntryScript>().animationObj.SetActive(true);
            TweenPosition movePosition = child.GetComponent<VaultEntryScript>().animationObj.GetComponent<TweenPosition>();
            movePosition.from = new Vector3(0, -Screen.height, 0);
            movePosition.to = Vector3.zero;
            // Each entry starts one screen height below its slot and rises into it. With a 0.10 s
            // step, the fourth entry (i = 3) starts 0.3 s after the first.
            movePosition.delay = i * ENTRY_RELEASE_DEALY;
            child.GetComponent<VaultEntryScript>().animationObj.transform.localPosition = movePosition.from;
            movePosition.PlayForward();
        }
    }

    public override void Pop()
    {
        UIManager.Instance.hud.contextbar_.ContextButtonClicked -= ContextBarScript_ContextButtonClicked;
        // Closes at once through TransitionComplete, with no exit animation.
        TransitionComplete();
    }

    #endregion

    #region Public Methods

    private void dtdp_ItemDropped(VaultEntryScript entry)
    {
        // A drop outside the drop zone changes nothing here apart from the brew button refresh
        // below.
        if (entry.DraggableUIElement.IsOver(dropZone.gameObject))
        {
            bool found = false;
            // Takes the first empty drop point in list order. The dragged sprite itself is moved
            // there, not a copy, and it is tweened from where it was released to the centre of the
            // point.
            foreach (GameObject dropPoint in dropPoints)
            {
                if (dropPoint.transform.childCount == 0)
                {
                    GameObject copiedEntry = entry.DraggableUIElement.gameObject;
                    copiedEntry.transform.parent = dropPoint.transform;
                    copiedEntry.layer = LayerMask.NameToLayer("HUD");
                    TweenPosition positionTween = copiedEntry.GetComponent<TweenPosition>();
                    positionTween.SetStartToCurrentValue();
                    positionTween.to = Vector3.zero;
                    positionTween.ResetToBeginning();
                    positionTween.PlayForward();
                    found = true;
                    break;
                }
            }

            // When every drop point is full, the entry goes back to where it was dragged from.
            if (!found)
            {
                entry.DraggableUIElement.ReturnToOrigin();
            }
        }

        UpdateBrewButton();
    }

    private void UpdateBrewButton()
    {
        // True only when each drop point has a child; an empty dropPoints list counts as all
        // filled.
        bool enteredAll = true;
        for (int i = 0; i < dropPoints.Count; i++)
        {
            if (dropPoints[i].transform.childCount == 0)
            {
                enteredAll = false;
                break;
            }
        }

        TweenScale scale = brewButton.GetComponent<TweenScale>();
        TweenAlpha alpha = brewButton.GetComponent<TweenAlpha>();
        BoxCollider collider = brewButton.GetComponent<BoxCollider>();

        // Tweens start only when the scale tween is not active, so a tween that is already playing
        // is not restarted. The collider is switched along with them, so the button can be pressed
        // only once all points are filled.
        if (enteredAll && !scale.isActiveAndEnabled)
        {
            scale.PlayForward();
            alpha.PlayForward();
            collider.enabled = true;
        }
        else if (!enteredAll && !scale.isActiveAndEnabled)
        {
            scale.PlayReverse();
            alpha.PlayReverse();
            collider.enabled = false;
        }
    }

    /// <summary>
    /// Brews the two items in the drop points: the pair goes into the whirlpool's queue with the
    /// best offer, and the menu closes. A refused pair shows its notification and the menu stays.
    /// </summary>
    public void Brew()
    {
        EntityStatic[] items = new EntityStatic[2];
        for (int i = 0; i < items.Length; i++)
        {
            // A dropped item is its entry's sprite; the entry it was dragged from knows the item.
            DraggableUIElement dropped = dropPoints[i].transform.GetChild(0).GetComponent<DraggableUIElement>();
            items[i] = dropped.MParent.GetComponentInParent<VaultEntryScript>().EntityStatic;
        }

        GameCraftQueueAddPair command = GameServerState.Instance.craftQueueAddPair(target.InstanceItem, items[0], items[1]);
        // The best offer is applied before validation, so the check uses the offered cost.
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        if (GameServerState.Instance.isValidCommand(command, true))
        {
            GameServerState.Instance.commandExecute(command);
            UIManager.Instance.PopMenu();

            // Clears the selection if the whirlpool is still the selected entity once the menu has
            // closed.
            if (target.Grid.SelectedEntity == target)
            {
                target.Grid.DeselectEntity();
            }
        }
    }

    #endregion

    private void ContextBarScript_ContextButtonClicked(ContextBarScript.ContextButtonClickedArgs args)
    {
        // Matched by the button's GameObject name; every other context button is ignored.
        if (args.button.name == "ContextButton_Recipes")
        {
            // The recipe list opens over this menu and brews for the same whirlpool.
            WhirlpoolRecipeList recipeList = UIManager.Instance.PushMenu(RECIPE_MENU, gameObject).GetComponent<WhirlpoolRecipeList>();
            recipeList.target = target;
            recipeList.Init(this, ((StructureStatic)target.EntityStatic).getRecipeBook());
        }
    }
}
