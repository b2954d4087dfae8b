/*
 * Blade menu entry for one buyable entity. Init fills in the name, price, storage count, genes,
 * lock state and new-item badge from the entity's static data and from a buy command priced with
 * the best offer, then returns that command. Drag and click events on the object sprite become
 * info requests and the base class's grabbed and dropped events. Gene widgets are pooled and
 * reused across Init calls, and Init can run again on the same entry because a sale tag offer
 * change re-runs it. The lock state is read back from the object sprite's collider.
 */
using UnityEngine;
#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Game;
using Game.Shared;
using Game.Shared.Command;

public class BladeEntryGameEntity : BladeEntryScript
{
    public Shader standardShader;
    public Shader greyScaleShader;

    EntityStatic entityStatic;
    public EntityStatic EntityStatic
    {
        get { return entityStatic; }
    }
    public GameObject genePrefab;
    public GameEntitySaleTag saleTag;
    public UILabel itemName;
    public UI2DSprite currencySprite;
    public UI2DSprite leafSprite;
    public UILabel currencyLabel;
    public UIGrid geneGrid;
    public GameObject newItemNotification;

    /// <summary>
    /// Pool of gene widgets under geneGrid; widgets are deactivated rather than destroyed, so a
    /// later Init can reuse them.
    /// </summary>
    List<GeneEntryScript> cachedEntries = new List<GeneEntryScript>();
    bool showInfo;
    public bool ShowInfo
    {
        get { return showInfo; }
        set { showInfo = value; }
    }

    UIWidget widget;

    /// <summary>
    /// Returns the pooled gene widget at index, creating a child of geneGrid when index is past the
    /// pool's end, then activates it and binds it to gene. Init calls this with indexes counting up
    /// from 0, so a missing index always equals the pool count and the new widget takes that slot.
    /// </summary>
    GeneEntryScript GetGeneEntry(int index, Game.Shared.MonsterGene gene)
    {
        GeneEntryScript entry;
        if (index >= cachedEntries.Count)
        {
            GameObject instance = NGUITools.AddChild(geneGrid.gameObject, genePrefab);
            entry = instance.GetComponent<GeneEntryScript>();

            cachedEntries.Add(entry);
        }
        else
        {
            entry = cachedEntries[index];
        }
        entry.gameObject.SetActive(true);

        entry.Init(gene);

        return entry;
    }

    void HideGeneEntries()
    {
        for (int i = 0; i < cachedEntries.Count; i++)
        {
            cachedEntries[i].gameObject.SetActive(false);
        }
    }

    public void Clean()
    {
        entityStatic = null;
    }

    /// <summary>
    /// Builds a buy command for the entity on the given island and applies the best offer found for
    /// it, so its cost and offer reflect any current sale. Init uses the result for the price, the
    /// sale tag and the structure limit check.
    /// </summary>
    public static GameEntityBuy GenerateCommand(EntityStatic entityStatic, int islandId)
    {
        GameEntityBuy result = GameServerState.Instance.entityBuy_v2(entityStatic.getDatabaseID(), islandId, 0, 0, 0, false);
        Offer bestOffer = GameServerState.Instance.findBestOffer(result, false);
        GameServerState.Instance.applyOffer(result, bestOffer);
        return result;
    }

    public override ServerCommand Init(BladeMenuScript parent, EntityStatic entityStatic)
    {
        // Hides genes left over from a previous entity before any new ones are shown.
        HideGeneEntries();
        newItemNotification.SetActive(false);
        widget = GetComponent<UIWidget>();
        this.entityStatic = entityStatic;
        showInfo = true;
        objectSprite.material = null;
        parentPanel = parent.contentPanel;
        parentMenu = parent;
        GetComponent<UIDragScrollView>().scrollView = parent.scrollView;
        itemName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(entityStatic.getName());
        itemName.effectColor = new Color(0.3f, 0.01f, 0.02f);

        // remove event for controlling entry info on single click in case its already assigned
        objectSprite.GetComponent<DraggableUIElement>().ElementClicked -= Selected;

        objectSprite.GetComponent<DraggableUIElement>().ElementClicked += Selected;

        GameEntityBuy buyCommand = GenerateCommand(this.entityStatic, GameStateManager.Instance.GetCurrentIsland().getDatabaseID());

        // For decorations, show amount in storage
        if (entityStatic.getType() == EntityType.DECORATION)
        {
            // A decoration already in storage shows the storage text, with {QUANTITY} replaced by
            // the count, instead of a price, and the coin icon is hidden.
            long currentDecorationQuantity = GameServerState.Instance.getPlayerInventory().count(entityStatic.getDatabaseID());
            if (currentDecorationQuantity > 0)
            {
                currencySprite.gameObject.SetActive(false);
                currencyLabel.gradientTop = new Color(0.98f, 0.96f, 0.04f);
                currencyLabel.gradientBottom = new Color(0.45f, 0.82f ,0.0f);
                currencyLabel.effectColor = new Color(0.004f, 0.29f, 0.02f);
                String stringFormat = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_INVENTORY_QUANTITY_IN_STORAGE");
                Regex regex = new Regex("{QUANTITY}");
                stringFormat = regex.Replace(stringFormat, currentDecorationQuantity.ToString());
                currencyLabel.text = stringFormat;
            }
        }

        // setup cost.
        List<InventoryEntity> entityCost = entityStatic.getCost(GameStateManager.Instance.GetCurrentIslandId());
        if (entityCost != null)
        {
            if (entityCost.Count > 0)
            {
                // The price is written only when the player owns none of this entity. It is the
                // first entry of the offer-adjusted command cost, formatted with group separators,
                // so 12500 shows as 12,500 in cultures that use commas.
                if (GameServerState.Instance.getPlayerInventory().count(entityStatic.getDatabaseID()) == 0)
                {
                    List<InventoryEntity> costList = GameServerState.Instance.commandCost(buyCommand);
                    currencyLabel.text = costList[0].getCount().ToString("N0");
                    currencySprite.load(costList[0].getStaticData().IconRef);
                    currencySprite.gameObject.SetActive(true);
                    FontProperties.ApplyProperties(costList[0].getStaticData().fontProperties, currencyLabel);
                }
            }
        }

        saleTag.DisplayOffer(buyCommand, buyCommand.offer);


        DraggableUIElement draggable = objectSprite.GetComponent<DraggableUIElement>();
        if (draggable != null)
        {
            if (objectSprite.GetComponent<DraggableToGrid>())
                objectSprite.GetComponent<DraggableToGrid>().entityStatic = entityStatic;

            // Removing each handler before adding it keeps exactly one subscription per handler
            // when Init runs again.
            draggable.ElementSelected -= Selected;
            draggable.ElementGrabbed -= Grabbed;
            draggable.ElementDropped -= Dropped;
            draggable.ElementSelected += Selected;
            draggable.ElementGrabbed += Grabbed;
            draggable.ElementDropped += Dropped;
        }

        objectSprite.sprite2D = null;
        if (entityStatic.getType() == EntityType.MONSTER)
        {
            MonsterStatic monster = (MonsterStatic)entityStatic;
            List<Game.Shared.MonsterGene> genes = monster.getSortedGenes();
            // Each gene index maps to one pooled widget; Reposition then lays out the active ones.
            for(int i = 0; i < genes.Count; i++)
            {
                GeneEntryScript geneEntry = GetGeneEntry(i, genes[i]);
            }
            geneGrid.Reposition();

            // Should we display new notification indication (lock icon is hidden behind new badge)
            RecipeStatic monsterRecipe = GameServerState.Instance.findMonsterRecipe(monster.getDatabaseID());
            if (monsterRecipe != null)
            {
                long count = GameServerState.Instance.getPlayerInventory().count(monsterRecipe.getDatabaseID());
                // The new badge shows only when the player has reached the monster's level and
                // owns none of its recipe.
                if (GameServerState.Instance.getPlayerLevel() >= entityStatic.getLevel() && count == 0)
                    newItemNotification.SetActive(true);
            }

            objectSprite.load(monster.IconRef);
        }
        else
        {
            objectSprite.load(entityStatic.IconRef);
        }

        // check locked.
        SetLocked((GameServerState.Instance.getPlayerLevel() < entityStatic.getLevel()));
        // A structure whose buy command fails validation with LIMIT_EXCEEDED is locked even at a
        // sufficient level, and it shows the per-island maximum in the currency label.
        if(entityStatic.getType() == EntityType.STRUCTURE)
        {
            if(GameServerState.Instance.commandValidate(buyCommand) == ServerCommand.ValidationCode.LIMIT_EXCEEDED)
            {
                SetLocked(true);
                // SetLocked disables the currency label, so it is turned back on here to show the
                // limit text.
                currencyLabel.enabled = true;
                currencyLabel.gradientBottom = currencyLabel.gradientTop = Color.white;
                currencyLabel.effectColor = new Color(0.29f, 0.003f, 0.02f);
                String stringFormat = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_LIMIT_MET");
                stringFormat = Regex.Replace(stringFormat, "{LIMIT_NUM}", (entityStatic as StructureStatic).maxPerIsland.ToString());
                currencyLabel.text = stringFormat;
            }
        }

        currencySprite.GetComponent<UIWidget>().UpdateAnchors();

        // Monsters set their badge from recipe ownership above; other entities use the player's
        // list of new entities.
        if(entityStatic.getType() != EntityType.MONSTER)
        {
            newItemNotification.SetActive(GameServerState.Instance.getPlayerOptions().NewEntities.Contains(entityStatic));
        }

        return buyCommand;
    }

    /// <summary>
    /// Opens the parent menu's info view for this entity unless ShowInfo has been turned off.
    /// </summary>
    void Selected()
    {
        if(ShowInfo)
            parentMenu.ShowInfo(entityStatic);
    }

    void Grabbed(object sender, System.EventArgs args)
    {
        RaiseEntryGrabbed(this);
    }

    void Dropped(object sender, System.EventArgs args)
    {
        RaiseEntryDropped(this);
    }

    /// <summary>
    /// Toggles the locked look and input. An enabled collider means unlocked, so the body runs only
    /// when the requested state differs from the current one, and the additive tint is never
    /// applied twice. Locking subtracts 0.5 from the RGB of the frame, backing, sprite, leaf and
    /// genes (white 1.0 becomes 0.5), and unlocking adds it back. Alpha is untouched because the
    /// tint's alpha is 0.
    /// </summary>
    public void SetLocked(bool locked)
    {
        if (locked == objectSprite.GetComponent<BoxCollider>().enabled)
        {
            Color tintColor = new Color(0.5f, 0.5f, 0.5f, 0);
            if (locked)
                tintColor *= -1;

            frame.color += tintColor;
            backing.color += tintColor;
            objectSprite.color += tintColor;
            leafSprite.color += tintColor;

            currencyLabel.enabled = !locked;
            currencySprite.enabled = !locked;
            objectSprite.GetComponent<BoxCollider>().enabled = !locked;

            // Locking hides the sale tag; unlocking does not show it again here.
            if(saleTag.gameObject.activeSelf && locked)
                saleTag.gameObject.SetActive(!locked);

            // tint genes
            for(int i = 0; i < geneGrid.transform.childCount; i++)
            {
                Transform child = geneGrid.transform.GetChild(i);
                child.GetComponent<GeneEntryScript>().Tint(tintColor);
            }

            // adjust text if they do not meet level requirements
            if(locked)
            {
                // Only a level shortfall rewrites the name, as red text via an NGUI colour tag
                // with {UNLOCK_LEVEL} replaced; a structure limit lock keeps the normal name.
                if (GameServerState.Instance.getPlayerLevel() < entityStatic.getLevel())
                {
                    String stringFormat = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_MAP_ENTRY_UNLOCK_LEVEL");
                    Regex regex = new Regex("{UNLOCK_LEVEL}");
                    stringFormat = regex.Replace(stringFormat, entityStatic.getLevel().ToString());

                    itemName.text = "[FF0000]" + stringFormat;
                    itemName.effectColor = Color.red - (Color.white / 2);
                }
            }
            else
            {
                itemName.effectColor = new Color(0.210f, 0.33f, 0.1f);
            }
        }
    }

    void DraggableUIElement_ElementClicked()
    {
        
    }

    /// <summary>
    /// Releases the icon and hides the sale tag when the entry is dismissed; saleTag is
    /// null-checked here.
    /// </summary>
    public void OnDismissed()
    {
        objectSprite.sprite2D = null;
        if (saleTag != null)
        {
            saleTag.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Subscribed once in Awake, so every offer status change of the sale tag rebuilds the entry
    /// through Init with the same menu and entity.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        saleTag.OfferStatusChanged += saleTag_OfferStatusChanged;
    }

    void saleTag_OfferStatusChanged()
    {
        Init(parentMenu, entityStatic);
    }
}
