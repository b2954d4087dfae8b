/*
 * Defines the attachments that context bar buttons carry: a base class with a virtual Init that
 * receives the bar and the button, and five subclasses that each decorate one button. One counts
 * new entities placeable on the current island. One offers like and dislike voting for the island
 * and sends a GameIslandVote command. Three preview currency amounts (removal cost, sell return,
 * next zodiac spin cost) by asking GameServerState for a command's recipe, reward or cost without
 * executing it. Most place themselves relative to the parent button widget's size, and the ones
 * that subscribe to game events unsubscribe in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using Game.Shared.Command;
using Game.Shared;
using Game;
using System.Collections.Generic;
using DG.Tweening;
using System;

/// <summary>
/// Base class for context button attachments. OnContextButtonClicked will be called on each attachment.
/// The attachments can differentiate themselves by looking at their parent.
/// </summary>
public class ContextButtonAttachment : MonoBehaviour
{
    /// <summary>
    /// The base Init does nothing, so subclasses may call base.Init freely; each override does its
    /// own setup here.
    /// </summary>
    public virtual void Init(ContextBarScript contextBar, ContextBarButtonScript button)
    {
    }
}

/// <summary>
/// Displays a notification icon and count of new items added since the last action bar show. Controlled
/// by the PlayerOptions value "NewEntities"
/// </summary>
public class NewItemsAttachment : ContextButtonAttachment
{
    public GameObject notificationIcon;
    public UILabel countLabel;

    void Awake()
    {
        // Both events trigger a recount, so the badge follows option changes and island switches.
        GameServerState.Instance.getPlayerOptions().NewEntitesChanged += new Options.PlayerOptions.NewEntitiesChangedDelegate(UpdateNewItemsNotification);
        GameStateManager.Instance.IslandLoadComplete += new GameStateManager.IslandLoadCompleteDelegate(UpdateNewItemsNotification);
    }
    void OnDestroy()
    {
        // Removing a newly constructed delegate still works, because delegate equality compares
        // the target and the method.
        GameServerState.Instance.getPlayerOptions().NewEntitesChanged -= new Options.PlayerOptions.NewEntitiesChangedDelegate(UpdateNewItemsNotification);
        GameStateManager.Instance.IslandLoadComplete -= new GameStateManager.IslandLoadCompleteDelegate(UpdateNewItemsNotification);
    }

    // Called from events
    void UpdateNewItemsNotification()
    {
        List<EntityStatic> newEntities = GameServerState.Instance.getPlayerOptions().NewEntities;

        //only care about new monsters and island entities, like structures and env objects
        int newEntityCount = 0;
        // With no current island the method returns early, leaving the icon and label as they
        // were.
        IslandDataContainer island = GameStateManager.Instance.GetCurrentIsland();
        if(island == null)
        {
            //nothing to do
            return;
        }
        IslandStatic islandStatic = island.IslandInfo;
        for(int i = 0; i < newEntities.Count; i++)
        {
            // Monsters count only if valid for this island, while structures and decorations pass
            // this test unconditionally. All of them must then appear in placableTypes; for
            // example, with placableTypes {MONSTER, STRUCTURE}, a new decoration is skipped and a
            // new structure is counted.
            if((newEntities[i].getType() == EntityType.MONSTER && (newEntities[i] as MonsterStatic).isValidIsland(islandStatic.getDatabaseID()))
                || (newEntities[i].getType() == EntityType.STRUCTURE || newEntities[i].getType() == EntityType.DECORATION))
            {
                if (islandStatic.placableTypes.Contains(newEntities[i].getType()))
                {
                    ++newEntityCount;
                }
            }
        }

        //show the panel and count if there are new items
        if (newEntityCount > 0)
        {
            if(!notificationIcon.activeSelf)
                notificationIcon.SetActive(true);
            // The label is only written when the count is positive; when the count is zero the
            // icon is hidden and the label keeps its old text.
            countLabel.text = newEntityCount.ToString();
        }
        else
        {
            if (notificationIcon.activeSelf)
                notificationIcon.SetActive(false);
        }
    }

    public override void Init(ContextBarScript contextBar, ContextBarButtonScript button)
    {
        base.Init(contextBar, button);
        // Counts immediately, because the subscribed events only fire on later changes.
        UpdateNewItemsNotification();

        UIWidget parent = transform.parent.GetComponent<UIWidget>();
        // Sits left of center and near the top of the parent; for a 200 by 100 parent this gives
        // (-50, 40).
        gameObject.transform.localPosition = new Vector3(-parent.width * 0.25f, parent.height / 2f * 0.8f, 0);
    }
}

/// <summary>
/// The logic for determining whether to show the rating attachment is located in LuaReplacement. Those methods will determine
/// whether to show the attachment at all, and whether the rating buttons are enabled.
/// </summary>
public class RateIslandAttachment : ContextButtonAttachment
{
    private enum Rating { LIKE, DISLIKE, NONE };
    public UIWidget inputRoot;
    public UI2DSprite ratedIcon;
    public AlphaSprite likeSprite;
    public AlphaSprite dislikeSprite;

    ContextBarButtonScript button;
    ContextBarScript contextBar;
    bool visible;

    UIFollowTarget followTarget;

    /// <summary>
    /// Holds the current show or hide tweens so that each new toggle can kill them before starting
    /// its own.
    /// </summary>
    List<Tween> activeTweens;

    public override void Init(ContextBarScript contextBar, ContextBarButtonScript button)
    {
        base.Init(contextBar, button);
        this.contextBar = contextBar;
        this.button = button;
        activeTweens = new List<Tween>();

        // These subscriptions are made in Init, so OnDestroy guards the contextBar one in case
        // Init never ran.
        contextBar.ContextButtonClicked += contextBar_ButtonClicked;
        GameStateManager.Instance.IslandLoadComplete += UpdateButtonState;

        //move to the context bar
        transform.SetParent(contextBar.transform);
        followTarget = GetComponent<UIFollowTarget>();
        if (followTarget == null)
            followTarget = gameObject.AddComponent<UIFollowTarget>();
        followTarget.target = button.attachmentAnchor;

        // Starts hidden: the input root shrinks to 0.8 scale and fades to alpha 0.
        Hide();
    }

    public void Like()
    {
        SetRating(Rating.LIKE);
    }

    public void Dislike()
    {
        SetRating(Rating.DISLIKE);
    }

    void Start()
    {
        // Start also evaluates whether voting is allowed, using the bar and button stored by Init.
        UpdateButtonState();
    }

    void SetRating(Rating rating)
    {
        // The command executes only when validation returns SUCCESS, but the button is disabled
        // and the chosen rating is shown whatever the result.
        Hide();

        GameIslandVote vote = CreateVoteCommand(rating);
        ServerCommand.ValidationCode result = GameServerState.Instance.commandValidate(vote);
        if (result == ServerCommand.ValidationCode.SUCCESS)
        {
            GameServerState.Instance.commandExecute(vote);
        }

        contextBar.SetButtonEnabled(button.name, false);
        DisplayRating(rating);
    }

    GameIslandVote CreateVoteCommand(Rating rating)
    {
        // Only LIKE yields true, so DISLIKE and NONE both build a vote with false.
        GameIslandVote vote = GameServerState.Instance.voteForIsland(GameServerState.Instance.getPlayerUserID(), GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), rating == Rating.LIKE);

        // The best offer is applied before the command is returned, so later validation sees the
        // offered terms.
        Offer bestOffer = GameServerState.Instance.findBestOffer(vote, false);
        GameServerState.Instance.applyOffer(vote, bestOffer);

        return vote;
    }

    void contextBar_ButtonClicked(ContextBarScript.ContextButtonClickedArgs args)
    {
        // Clicking this attachment's own button toggles the panel; clicking any other button hides
        // it if it is open.
        if (args.button == button.ButtonStatic)
        {
            SetVisible(!visible);
        }
        else
        {
            if (visible)
                Hide();
        }
    }

    void Show()
    {
        SetVisible(true);
    }

    void Hide()
    {
        SetVisible(false);
    }

    void DisplayRating(Rating rating)
    {
        switch (rating)
        {
            case Rating.LIKE:
                ratedIcon.sprite2D = likeSprite;
                break;

            case Rating.DISLIKE:
                ratedIcon.sprite2D = dislikeSprite;
                break;

            case Rating.NONE:
                ratedIcon.sprite2D = null;
                break;
        }

        // The icon starts transparent and raised by this widget's height. After 0.25 s it drops to
        // 0 over 0.75 s with a bounce, while fading in over 0.5 s.
        ratedIcon.alpha = 0;
        ratedIcon.enabled = true;
        ratedIcon.transform.localPosition = new Vector3(0, GetComponent<UIWidget>().height, 0);
        ratedIcon.transform.DOLocalMoveY(0, 0.75f)
            .SetEase(Ease.OutBounce)
            .SetDelay(0.25f);

        DOTween.To(() =>
        {
            return ratedIcon.alpha;
        },
        x =>
        {
            ratedIcon.alpha = x;
        }, 1, 0.5f)
            .SetDelay(0.25f);
    }

    void SetVisible(bool visible)
    {
        this.visible = visible;
        // Kills every running tween first, so fast toggles never leave a scale or alpha tween
        // fighting the new one.
        while (activeTweens.Count > 0)
        {
            activeTweens[0].Kill();
            activeTweens.RemoveAt(0);
        }

        if (visible)
        {
            activeTweens.Add(inputRoot.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack));
            activeTweens.Add(DOTween.To(() =>
            {
                return inputRoot.alpha;
            },
            x =>
            {
                inputRoot.alpha = x;
            }, 1, 0.2f));
        }
        else
        {
            activeTweens.Add(inputRoot.transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.InQuad));
            activeTweens.Add(DOTween.To(() =>
            {
                return inputRoot.alpha;
            },
            x =>
            {
                inputRoot.alpha = x;
            }, 0, 0.2f));
        }
    }

    void UpdateButtonState()
    {
        // Builds a LIKE vote only to test validity; the result enables or disables the button, and
        // the rating icon is cleared.
        GameIslandVote potentialVote = CreateVoteCommand(Rating.LIKE);
        ServerCommand.ValidationCode voteValidation = GameServerState.Instance.commandValidate(potentialVote);
        contextBar.SetButtonEnabled(button.name, voteValidation == ServerCommand.ValidationCode.SUCCESS);
        DisplayRating(Rating.NONE);
    }

    void OnDestroy()
    {
        if (contextBar != null)
        {
            contextBar.ContextButtonClicked -= contextBar_ButtonClicked;
        }
        // Unsubscribed unconditionally; the Init subscription is the only one it undoes.
        GameStateManager.Instance.IslandLoadComplete -= UpdateButtonState;
    }
}

/// <summary>
/// Shows the price it will cost to remove an item/monster.
/// </summary>
public class RemovalPriceAttachment : ContextButtonAttachment
{
    public UI2DSprite currencySprite;
    public UILabel currencyLabel;

    public Shader Anim2DNormalAlpha;

    public override void Init(ContextBarScript contextBar, ContextBarButtonScript button)
    {
        // Only obstacles get a removal price; for any other selection the attachment keeps its
        // defaults and is not repositioned.
        UIObstacle obstacle = contextBar.luaReplacement.SelectedEntity() as UIObstacle;
        if (obstacle == null)
        {
            return;
        }

        RecipeStatic recipe = null;
        // Picks the first recipe whose first reward is the player's structure-destroy entity.
        foreach (RecipeStaticDbRef recipeRef in (obstacle.EntityStatic as StructureStatic).getRecipeBook().getRecipes())
        {
            if (recipeRef.Object.getRewards() != null 
                && recipeRef.Object.getRewards()[0].getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureDestroy().getDatabaseID())
            {
                recipe = recipeRef.Object;
                break;
            }
        }

        if (recipe == null)
        {
            return;
        }

        // The first requirement is taken as the cost, and its count is negated for display, so a
        // stored -50 shows as 50.
        if (recipe.getRequirements().Count > 0)
        {
            InventoryEntity cost = recipe.getRequirements()[0];

            currencyLabel.text = (cost.getCount() * -1).ToString();
            FontProperties.ApplyProperties(cost.getStaticData().fontProperties, currencyLabel);
            currencySprite.load(cost.getStaticData().IconRef);
        }

        // Puts the attachment at the parent widget's top-left corner, half its width left and half
        // its height up.
        gameObject.transform.localPosition = new Vector3(-transform.parent.GetComponent<UIWidget>().width / 2f, transform.parent.GetComponent<UIWidget>().height / 2f, 0);
    }
}

/// <summary>
/// Displays the sell price of the currently selected entity.
/// </summary>
public class SellPriceAttachment : ContextButtonAttachment
{
    public UI2DSprite currencySprite;
    public UILabel currencyLabel;

    public override void Init(ContextBarScript contextBar, ContextBarButtonScript button)
    {
        UIGameEntity toSell = contextBar.luaReplacement.SelectedEntity();
        if (toSell != null)
        {
            UIGameEntity uiEntity = toSell;
            // Builds a sell command and applies its best offer, then reads the rewards it would
            // give without executing it.
            GameEntitySell command = GameServerState.Instance.sellItem(uiEntity.InstanceItem);
            Offer offer = GameServerState.Instance.findBestOffer(command, false);
            GameServerState.Instance.applyOffer(command, offer);

            IList<InventoryEntity> returns = GameServerState.Instance.commandReward(command);

            gameObject.transform.localPosition = new Vector3(-transform.parent.GetComponent<UIWidget>().width / 2f, transform.parent.GetComponent<UIWidget>().height / 2f, 0);

            // Get gem value
            foreach (InventoryEntity ie in returns)
            {
                // Shows the first coin or diamond reward; "N0" adds group separators, so 12500
                // becomes "12,500" in an English culture.
                if (GameServerStateBase.isCoins(ie) || GameServerStateBase.isDiamonds(ie))
                {
                    currencyLabel.text = ie.getCount().ToString("N0");
                    currencySprite.load(ie.getStaticData().IconRef);

                    FontProperties.ApplyProperties(ie.getStaticData().fontProperties, currencyLabel);
                    break;
                }
            }

            // The reward list is handed back once the label and sprite are filled, and it is not
            // touched after this.
            GameServerState.ReturnInventoryEntityList(returns, true);
        }
    }
}

/// <summary>
/// Shows the cost of the next zodaic spin directly above it in the UI.
/// </summary>
public class SpinPriceAttachment : ContextButtonAttachment
{
    public UI2DSprite currencySprite;
    public UILabel currencyLabel;

    public bool autoPosition = true;
    private ZodiacStarChartMenuScript zodiacMenu;
    /// <summary>
    /// Gates only the event-driven refresh; direct Refresh calls always run.
    /// </summary>
    private bool allowUpdate = true;

    public bool AllowUpdate
    {
        get { return allowUpdate; }
        set { allowUpdate = value; }
    }

    public override void Init(ContextBarScript contextBar, ContextBarButtonScript button)
    {
        Refresh();
    }

    public void Refresh()
    {
        // The zodiac menu is found lazily. On the first find this subscribes and recurses once;
        // the inner call fills the display, and the outer call then fills it again, since
        // zodiacMenu is now set and no further recursion happens.
        if (zodiacMenu == null)
        {
            zodiacMenu = UIManager.Instance.FindActiveMenuOfType<ZodiacStarChartMenuScript>();
            if (zodiacMenu != null)
            {
                zodiacMenu.OnSpinCommandUpdated += zodiacMenu_OnSpinCommandUpdated;
                Refresh();
            }
        }

        // With no menu or no pending spin command, the display is left unchanged.
        if (zodiacMenu == null || zodiacMenu.SpinCommand == null)
        {
            return;
        }

        float positionX = -transform.parent.GetComponent<UIWidget>().width / 2f;

        ServerCommand serverCommand = zodiacMenu.SpinCommand;
        IList<InventoryEntity> costs = GameServerState.Instance.commandCost(serverCommand);
        // No cost means a free spin: the sprite is cleared, the localized free label is shown, and
        // X shifts by the label's own offset; for example, a parent 120 wide with the label at x
        // 20 gives -60 - 20 = -80.
        if (costs == null || costs.Count == 0)
        {
            // no cost, so this must be free
            currencySprite.sprite2D = null;
            currencyLabel.text = SOLVEDEXLocalization.Instance.getString("IAP_FREE_COST");
            FontProperties.ApplyProperties(GameServerState.Instance.getStaticData().getPlayerStaticState().getSpinnerSpin().fontProperties, currencyLabel);
            positionX -= currencyLabel.transform.localPosition.x;
        }
        else
        {
            // Only the first cost entry is displayed.
            InventoryEntity costEntity = costs[0];

            currencySprite.load(costEntity.getStaticData().IconRef);
            currencyLabel.text = costEntity.getCount().ToString();
            FontProperties.ApplyProperties(costEntity.getStaticData().fontProperties, currencyLabel);
        }

        // With autoPosition off, placement is left to whoever owns this attachment.
        if (autoPosition)
        {
            gameObject.transform.localPosition = new Vector3(positionX, transform.parent.GetComponent<UIWidget>().height / 2f, 0);
        }
    }

    public void Emphasize()
    {
        // Punches the scale by 1 on each axis over 0.75 s, with 2 vibrations and 0.2 elasticity.
        transform.DOPunchScale(new Vector3(1, 1, 1), 0.75f, 2, 0.2f);
    }

    void OnDestroy()
    {
        if (zodiacMenu != null)
        {
            zodiacMenu.OnSpinCommandUpdated -= zodiacMenu_OnSpinCommandUpdated;
        }
    }

    void zodiacMenu_OnSpinCommandUpdated(ServerCommand spinCommand)
    {
        // Skips refreshes while updates are held off, for example so the shown price can stay
        // fixed for a moment.
        if (allowUpdate)
        {
            Refresh();
        }
    }
}
