/*
 * Drives an NGUI game HUD. It shows coin, diamond and level/XP values, animating the currencies
 * with DOTween and the XP bar with a per-frame lerp timed by server time, and it switches groups
 * of HUD objects on and off for view mode, friend visits and tutorials. Gains and removals pass
 * through ItemGained and ItemRemoved, which may spawn flying collected-item objects whose
 * completion callbacks resync the labels from the player inventory, and then raise
 * ItemQuantityModified. Lookups from game entities to their notification icons and progress bars
 * let the HUD fade those icons and bars while any menu is open. Gift placement and monster
 * teleport load an island, hook the grid's placement event, and on confirmation price, validate
 * and run a server command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityCommon.Singleton;
using DG.Tweening;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;

/// <summary>
/// Awake creates the entity lookups and hides the optional controls. Start then subscribes to the
/// singleton events and stretches the HUD over its parent. Update animates the XP bar whenever
/// xpTweenValues holds a valid start time.
/// </summary>
public class HUDScript : MonoBehaviour
{
    /// <summary>
    /// Excluded from ToggleButtons, and enabled or disabled together with view mode.
    /// </summary>
    public ContextBarScript contextbar_;
    /// <summary>
    /// Receives the tween start and completion callbacks of flying non-currency items. It is also
    /// the flight destination for inventory-visible items when no explicit target is given.
    /// </summary>
    public VaultStatusScript vaultStatus;

    public CurrencyTweenValues coinTweenValues;
    public CurrencyTweenValues diamondTweenValues;
    /// <summary>
    /// State shared between TweenXp, which fills it in, and Update, which animates from it. A valid
    /// startTime means an XP animation is running.
    /// </summary>
    public XpTweenValues xpTweenValues;

    public UILabel coinsLabel;
    public UILabel diamondLabel;
    public UILabel levelLabel;
    public UILabel xpValueLabel;
    public UIProgressBar levelProgress;

    /// <summary>
    /// Its fill is set by UpdateLeadingSprite: 1 while the shown level differs from the target
    /// level, the target fill once they match, and 0 when the label is not a number.
    /// </summary>
    public UI2DSprite levelLeadingSprite;

    public ViewModeButton viewModeButton;

    public UIButton coinPurchaseButton;
    public UIButton diamondPurchaseButton;

    /// <summary>
    /// Update queues the level-up menu only when this flag and enableLevelUpMenu are both true.
    /// </summary>
    public bool displayLevelUp = true;

    public GameObject progressBarRoot;
    public GameObject notificationIconRoot;
    public GameObject collectedItemRoot;
    public GameObject UIWorldElementRoot;
    public GameObject goalsButton;
    public GameObject hudNotificationRoot;

    public UIWidget UIWorldElementBounds;

    public GameObject tutorialLauncherPrefab;

    public HUDSaleSticker saleSticker;

    // currency sale banners
    public CurrencySaleBanner coinsSaleBanner;
    public CurrencySaleBanner diamondsSaleBanner;

    // selection context that will be assigned to the active grid on view mode
    public SelectionContextStatic viewSelectionContext;

    // selection context that will be assigned to the active grid when visiting a friend
    public SelectionContextStatic friendSelectionContext;

    // elements active during view
    public List<GameObject> viewModeTogglable;

    // elements active during friends visit
    public List<GameObject> friendHUDTogglable;

    // elements active when user is admin
    public List<GameObject> adminHUDTogglable;

    // elements that can be disabled (for tutorial)
    public List<GameObject> currencyToggleable;

    // elements active during zodiac tutorial
    public List<GameObject> zodiacHUDTogglable;
    
    // elements active during storage mode
    public List<GameObject> storageModeTogglable;

    public TutorialSet introTutorialSet;

    #region EVENT 
    public delegate void HudButtonPressedDelegate();
    public delegate void ItemQuantityModifiedDelegate(ItemQuantityModifiedArgs args);
    public delegate void ViewModeStatusChangedDelegate(bool enabled);
    public delegate void PlayerLevelUpDelegate(int level);

    /// <summary>
    /// Carries the entities that ItemGained or ItemRemoved just handled.
    /// </summary>
    public class ItemQuantityModifiedArgs : EventArgs
    {
        public InventoryEntity[] inventoryEntities;
    }
    #endregion

    #region FIELD MEMBERS
    public event HudButtonPressedDelegate HudButtonPressed;
    /// <summary>
    /// Raised once per ItemGained or ItemRemoved call, after every trail for that call has been
    /// spawned.
    /// </summary>
    public event ItemQuantityModifiedDelegate ItemQuantityModified;
    /// <summary>
    /// Raised by SetViewModeEnabled after the togglable objects switch, but before the grid, camera
    /// and context bar are updated.
    /// </summary>
    public event ViewModeStatusChangedDelegate ViewModeStatusChanged;
    public event PlayerLevelUpDelegate PlayerLevelUp;

    /// <summary>
    /// Keyed by entity. The first registration wins and later ones for the same key are ignored.
    /// Created in Awake, so registration calls that run before Awake would fail.
    /// </summary>
    private Dictionary<UIGameEntity, NotificationIcon> notificationIconLookup;
    private Dictionary<UIGameEntity, ObjectProgressBar> progressBarLookup;

    /// <summary>
    /// The launcher instance from LaunchTutorial. It is replaced, and the old one destroyed, on
    /// each launch.
    /// </summary>
    private GameObject tutorial;

    private Coroutine fadeNotificationIconsCoroutine;
    #endregion

    #region PREFABS
    public GameObject progressBarPrefab_;
    public GameObject collectedItemPrefab;
    public GameObject coinTrailParticles;
    public GameObject diamondTrailParticles;
    public GameObject favoriteParticles;
    public GameObject entityStaticInfoWidgetPrefab;
    public GameObject unlockLevelTooltipPrefab;
    #endregion

    #region PROPERTIES
    public TutorialLauncherScript Tutorial
    {
        // Calls GetComponent on every read and returns null while no tutorial has been launched.
        get { return tutorial == null ? null : tutorial.GetComponent<TutorialLauncherScript>(); }
    }
    /// <summary>
    /// Write-only. EnableLevelUp sets the same backing field.
    /// </summary>
    public bool EnableLevelUpMenu
    {
        set { enableLevelUpMenu = value; }
    }
    #endregion
    // Use this for initialization

    void Start()
    {

        // Starts the leading sprite empty. The level-up menu is allowed by default until
        // EnableLevelUp turns it off.
        levelLeadingSprite.fillAmount = 0;

        enableLevelUpMenu = true;

        SubscribeToDelegates();
        UpdateHUDAnchors();
    }

    void Awake()
    {
        // Purchase buttons and sale banners start disabled here, so a later SetIAPEnabled(true) is
        // needed to turn them on.
        HideGoalsButton();
        HideViewModeButton();
        SetIAPEnabled(false);
        contextbar_.Disable();
        saleSticker.allowTouch = false;

        notificationIconLookup = new Dictionary<UIGameEntity, NotificationIcon>();
        progressBarLookup = new Dictionary<UIGameEntity, ObjectProgressBar>();
    }

    void UpdateHUDAnchors()
    {
        // Anchors the HUD widget to its parent with zero offsets on all four sides. OnUpdate makes
        // NGUI re-evaluate the anchors every frame, so the HUD keeps covering the parent when the
        // parent's size changes.
        UIWidget hudWidget = GetComponent<UIWidget>();

        hudWidget.SetAnchor(transform.parent);
        hudWidget.bottomAnchor.absolute = 0;
        hudWidget.topAnchor.absolute = 0;
        hudWidget.leftAnchor.absolute = 0;
        hudWidget.rightAnchor.absolute = 0;

        hudWidget.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
    }

    void SubscribeToDelegates()
    {
        // Each subscription here has a matching removal in OnDestroy. Without those removals, the
        // singletons would keep calling handlers on a destroyed HUD.
        GameStateManager.Instance.IslandLoadComplete += GameStateManager_IslandLoadComplete;
        UIManager.Instance.MenuPushed += UIManager_MenuPushed;
        UIManager.Instance.MenuPopped += UIManager_MenuPopped;
    }

    void OnDestroy()
    {
        GameStateManager.Instance.IslandLoadComplete -= GameStateManager_IslandLoadComplete;
        UIManager.Instance.MenuPushed -= UIManager_MenuPushed;
        UIManager.Instance.MenuPopped -= UIManager_MenuPopped;
    }

    private void UIManager_MenuPushed(string menu)
    {
        // Checks the count after the push, so any open menu hides the icons and bars. The root
        // alpha is also zeroed, on top of each bar's own fade.
        if (UIManager.Instance.ActiveMenus() > 0)
        {
            fadeOutNotificationIcons();
            fadeOutProgressBars(menu);
            progressBarRoot.GetComponent<UIWidget>().alpha = 0f;
        }
    }

    private void UIManager_MenuPopped()
    {
        // Runs only when the last menu closes. The null reason passed to the bars differs from the
        // "view" reason used by view mode.
        if (UIManager.Instance.ActiveMenus() <= 0)
        {
            notificationIconRoot.SetActive(true);
            fadeInNotificationIcons();
            fadeInProgressBars(null);
            progressBarRoot.GetComponent<UIWidget>().alpha = 1f;
        }
    }



    // Update is called once per frame
    void Update()
    {
        

        // The displayed level is taken from the label text and compared with the target level to
        // pick a branch. A label that cannot be parsed leaves newLevel at 0.
        if (xpTweenValues.startTime.isValid())
        {
            int newLevel;
            bool foundLevel = int.TryParse(levelLabel.text, out newLevel);
            // The label shows a higher level than the target, for example 7 against 5. The bar
            // snaps to the real state without animating.
            if(foundLevel && newLevel > xpTweenValues.newLevel)
            {
                SetXpImmediate();
            }
            else if (!foundLevel && levelLabel.text == SOLVEDEXLocalization.Instance.getString("LABEL_MAX_LEVEL"))
            {
                // Stop tweening
                xpTweenValues.startTime = ServerTime.InvalidTime();

                // Set the fill backwards
                levelLeadingSprite.width = 0;
                levelProgress.value = 0;
                levelLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_MAX_LEVEL");
                UpdateXpValueLabel();
            }
            else if(foundLevel && (newLevel == xpTweenValues.newLevel))
            {
                // Same level: lerps from startCompletion to percentComplete over 1000 ms. For
                // example, from 0.2 to 0.6 with 500 ms elapsed gives 0.4. Mathf.Lerp clamps t at
                // 1, so the bar lands exactly on the target and the equality check below ends the
                // animation.
                levelProgress.value = Mathf.Lerp(xpTweenValues.startCompletion, xpTweenValues.percentComplete, (float)xpTweenValues.startTime.elapsedTime(GameServerState.Instance.getTime()) / 1000f);
                UpdateXpValueLabel();
                // if tween is done, invalidate tween start time
                if (levelProgress.value == xpTweenValues.percentComplete)
                {
                    xpTweenValues.startTime = new ServerTime(0);
                }
            }
            else
            {
                // The label is below the target. The bar fills to 1 over 500 ms, then the label
                // steps up one level and the fill restarts from 0. For label 3 and target 5, that
                // makes two 500 ms fills (to 4, then to 5), after which the same-level branch
                // lerps to percentComplete.
                levelProgress.value = Mathf.Lerp(xpTweenValues.startCompletion, 1, (float)xpTweenValues.startTime.elapsedTime(GameServerState.Instance.getTime()) / 500f);

                // did the tween finish, if so update xp to target value and start a new tween
                if (levelProgress.value == 1)
                {
                    // Update the text
                    if(foundLevel)
                    {
                        // Shows the max-level text when the next level equals the maximum, and
                        // otherwise the label value plus one. The bar is then emptied for the next
                        // step.
                        levelLabel.text = newLevel + 1 == GameServerState.Instance.maxPlayerLevel() ? SOLVEDEXLocalization.Instance.getString("LABEL_MAX_LEVEL") : (long.Parse(levelLabel.text) + 1).ToString();

                        // Reset the fill meter
                        levelProgress.value = 0;
                    }
                    else if (newLevel + 1 >= GameServerState.Instance.maxPlayerLevel())
                    {
                        levelLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_MAX_LEVEL");
                        levelProgress.value = 0;
                    }
                    UpdateXpValueLabel();

                    // Make the text scale
                    TweenScale ts = levelLabel.GetComponent<TweenScale>();
                    // Replays the label's scale tween once for every level step.
                    ts.ResetToBeginning();
                    ts.PlayForward();

                    // If level is max level assign completion to zero and invalidate timestamp
                    if (newLevel + 1 == GameServerState.Instance.maxPlayerLevel())
                    {
                        xpTweenValues.startCompletion = 0f;
                        xpTweenValues.startTime = ServerTime.InvalidTime();
                    }
                    else
                    {
                        xpTweenValues.startCompletion = levelProgress.value;
                        xpTweenValues.startTime = GameServerState.Instance.getTime();
                    }

                    int newerLevel;
                    // The label is parsed again after the increment. The level-up menu and
                    // new-item marking use the newly shown level.
                    bool foundNewLevel = int.TryParse(levelLabel.text, out newerLevel);
                    if (enableLevelUpMenu && displayLevelUp)
                    {
                        // The menu is queued rather than pushed, one per level step, so gaining
                        // several levels at once queues several menus.
                        GameObject lvlMenu = UIManager.Instance.QueueMenu("menu_levelup");
                        if (foundNewLevel)
                        {
                            lvlMenu.GetComponent<LevelUpMenuScript>().Init(newerLevel);
                        }
                        else if (!foundNewLevel && levelLabel.text == SOLVEDEXLocalization.Instance.getString("LABEL_MAX_LEVEL"))
                        {
                            lvlMenu.GetComponent<LevelUpMenuScript>().Init(GameServerState.Instance.maxPlayerLevel());
                        }
                    }


                    if (foundNewLevel)
                    {
                        MarkNewObjectsForLevel(newerLevel);
                    }

                    // Compares the target with the newly shown level, so the leading sprite stays
                    // full until the label catches up.
                    UpdateLeadingSprite(xpTweenValues.newLevel, xpTweenValues.percentComplete);
                }
            }
        }
    }

    /// <summary>
    /// Shows the max-level text when the player is at the static maximum level. Otherwise it shows
    /// xpToLevel multiplied by the bar value, so the number follows the animated bar rather than
    /// the inventory. For example, 1200 needed at fill 0.25 reads "300 / 1,200".
    /// </summary>
    void UpdateXpValueLabel()
    {
        if (GameServerState.Instance.getActivePlayer().getLevel() == GameServerState.Instance.getStaticData().getPlayerStaticState().maxPlayerLevel)
        {
            xpValueLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_MAX_LEVEL");
        }
        else
        {
            long xpToLevelUp = GameServerState.Instance.xpToLevel();
            xpValueLabel.text = string.Format("{0:n0} / {1:n0}", xpToLevelUp * levelProgress.value, xpToLevelUp);
        }
    }

    #region PROPERTY
    /// <summary>
    /// Backing field for EnableLevelUpMenu. Start sets it to true.
    /// </summary>
    private bool enableLevelUpMenu;
    #endregion

    #region COINS

    /// <summary>
    /// The coin label tween that is running. SetCoins kills it before starting a new one, so two
    /// tweens never write the label at the same time.
    /// </summary>
    private Tween coinTween;
    public void SetCoins(long value)
    {
        if(coinTween != null)
        {
            coinTween.Kill();
        }
        // The duration comes from the target value, not from the change: value/500 clamped to
        // 0.1–1 s. For example, 25 gives 0.1 s linear, 100 gives 0.2 s linear, and 2000 gives 1 s
        // with OutQuint. Anything under 0.25 s uses linear easing.
        float duration = Mathf.Clamp(value / 500f, 0.1f, 1f);
        // The getter parses the label back with AllowThousands, so the tween starts from whatever
        // is on screen. The label must therefore always hold text in the format produced by
        // ToFormattedThousands.
        coinTween = DOTween.To(() => long.Parse(coinsLabel.text, System.Globalization.NumberStyles.AllowThousands), x => coinsLabel.text = ToFormattedThousands(System.Convert.ToInt64(x)), value, duration). SetEase( duration < .25f ? Ease.Linear : Ease.OutQuint);
    }
    #endregion
    #region DIAMONDS

    private Tween diamondTween;
    public void SetDiamonds(long value)
    {
        if( diamondTween != null)
        {
            diamondTween.Kill();
        }
        float duration = Mathf.Clamp(value / 500f, 0.1f, 1f);
        // Same scheme as SetCoins, applied to the diamond label and its own tween handle.
        diamondTween = DOTween.To(() => long.Parse(diamondLabel.text, System.Globalization.NumberStyles.AllowThousands), x => diamondLabel.text = ToFormattedThousands(System.Convert.ToInt64(x)), value, duration).SetEase( duration < .25f ? Ease.Linear : Ease.OutQuint);
    }
    #endregion

    #region LEVEL
    public void SetLevelLabel(int level)
    {
        // The max-level check uses the player's real level, not the argument. At or above the
        // maximum, the label shows the localized max-level text whatever level is passed in.
        levelLabel.text = GameServerState.Instance.getPlayerLevel() >= GameServerState.Instance.maxPlayerLevel() ? SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_MAX_LEVEL") : level.ToString();
    }
    public void SetLevelFill(long newXp, int xpForLevel)
    {
        // Float division. A zero xpForLevel would produce infinity or NaN, which is why ResetHud
        // passes 1.
        levelProgress.value = ((float)newXp / (float)xpForLevel);
    }
    #endregion

    public void ShowCoinIAP()
    {
        // Logs the HUD source as a metric event, then takes the same path as external callers.
        GameServerState.SendMetricEvent("menu_button", new[] { "source", "hud_show_coins" });
        ShowCoinIAPStatic();
    }

    public static void ShowCoinIAPStatic(string focusIAP = null, bool deepLinked = false)
    {
        // Opens the IAP menu focused on the coin static entity from the player static data.
        ShowIAPStatic(GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins(), focusIAP, deepLinked);
    }

    public void ShowDiamondIAP()
    {
        GameServerState.SendMetricEvent("menu_button", new[] { "source", "hud_show_diamonds" });
        ShowDiamondIAPStatic();
    }

    public static void ShowDiamondIAPStatic(string focusIAP = null, bool deepLinked = false)
    {
        ShowIAPStatic(GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds(), focusIAP, deepLinked);
    }

    public void ToggleButtons(bool state)
    {
        // Gets only the buttons under this HUD. Buttons inside the context bar are left unchanged.
        UIButton[] buttons = GetComponentsInChildren<UIButton>();

        foreach(UIButton button in buttons)
        {
            if(button.transform.IsChildOf(contextbar_.transform))
            {
                continue;
            }

            button.isEnabled = state;
        }
    }

    #region STATIC ENTITY IMPLEMENTATION 

    // For static entity based currencies (coins and diamonds)
    // Checks to see if the current menu is IAP, if so, just display that IAP
    // Otherwise, pop it and push a new one
    private static void ShowIAPStatic(EntityStatic entityStatic, string focusIAP = null, bool deepLinked = false)
    {
        // All menus are popped first. If a menu is still on top and has an IAPMenuScript, it is
        // reused; otherwise a new currency menu is pushed. Either way, DisplayIAPFor then shows
        // the requested currency.
        UIManager.Instance.PopAll();
        GameObject menu = UIManager.Instance.TopMenu();
        IAPMenuScript menuInfo;
        if (menu != null)
        {
            menuInfo = menu.GetComponent<IAPMenuScript>() ?? ShowIAPMenu(entityStatic);
        }
        else
        {
            menuInfo = ShowIAPMenu(entityStatic);
        }

        menuInfo.DisplayIAPFor(entityStatic, focusIAP, deepLinked);
    }

    private static IAPMenuScript ShowIAPMenu(EntityStatic entityStatic)
    {
        // Init runs on the new menu before the caller's DisplayIAPFor.
        GameObject iapMenu = UIManager.Instance.PushMenu("menu_currency");
        IAPMenuScript iapMenuScript = iapMenu.GetComponent<IAPMenuScript>();
        iapMenuScript.Init();
        return iapMenuScript;
    }
    #endregion

    public void TweenXp()
    {
        // Entry point for XP changes. It works from the level currently shown on the label, not
        // from any stored value.
        int newLevel;
        bool foundLevel = int.TryParse(levelLabel.text, out newLevel);
        var isMaxLevel = (GameServerState.Instance.getActivePlayer().getLevel() >= GameServerState.Instance.maxPlayerLevel());

        if (foundLevel)
        {
            // If we are tweening to the same level, set fill
            if (newLevel == 0 || newLevel > GameServerState.Instance.getActivePlayer().getLevel())
            {
                SetLevelLabel(GameServerState.Instance.getActivePlayer().getLevel());
                long playerXp = GameServerState.Instance.getPlayerInventory().count(GameServerStateBase.XPID());
                long xpToLevelUp = GameServerState.Instance.xpToLevel();
                levelProgress.value = (float)playerXp / (float)xpToLevelUp;
                UpdateXpValueLabel();
                return;
            }
        }

        // if player level is changed, give mediation reward
        if (foundLevel)
        {
            if (newLevel != GameServerState.Instance.getActivePlayer().getLevel())
            {
                // Fires whenever the shown level differs from the player's actual level.
                MeditationRequestEvent.levelChanged();
            }

            // At the maximum level the target is the max level with a fill of 0. Otherwise the
            // target is the player's level and the inventory XP divided by xpToLevel.
            xpTweenValues.newLevel = isMaxLevel ? GameServerState.Instance.maxPlayerLevel() : GameServerState.Instance.getActivePlayer().getLevel();
            xpTweenValues.startCompletion = levelProgress.value;
            xpTweenValues.percentComplete = isMaxLevel ? 0 : GameServerState.Instance.getPlayerInventory().count(GameServerStateBase.XPID()) / (float)GameServerState.Instance.xpToLevel();

            // Setting a valid start time is what starts the animation in Update.
            xpTweenValues.startTime = GameServerState.Instance.getTime();

            UpdateLeadingSprite(xpTweenValues.newLevel, xpTweenValues.percentComplete);
        }
        else if(isMaxLevel)
        {
            levelLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_MAX_LEVEL");
            levelProgress.value = 0;
        }
        UpdateXpValueLabel();
    }

    public void SetXpImmediate()
    {
        // Ends any running XP animation so Update stops changing the bar.
        if (xpTweenValues.startTime != ServerTime.InvalidTime())
        {
            xpTweenValues.startTime = ServerTime.InvalidTime();
        }
        if (GameServerState.Instance.getActivePlayer().getLevel() < GameServerState.Instance.maxPlayerLevel())
        {
            levelLabel.text = GameServerState.Instance.getActivePlayer().getLevel().ToString();
            long playerXp = GameServerState.Instance.getActivePlayer().getInventory().count(GameServerStateBase.XPID());
            // The XP needed is read from the static XP table at the current level index, while
            // TweenXp and UpdateXpValueLabel use xpToLevel.
            long xpToLevelUp = GameServerState.Instance.getStaticData().getPlayerStaticState().getXpTable().tableInt(GameServerState.Instance.getActivePlayer().getLevel());
            levelProgress.value = (float)playerXp / (float)xpToLevelUp;
        }
        else
        {
            levelLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_MAX_LEVEL");
            levelProgress.value = 0f;
        }
        UpdateXpValueLabel();
    }

    /// <summary>
    /// Display or hide HUD components
    /// </summary>
    /// <param name="enabled">
    /// true = Show,
    /// false = Hide
    /// </param>
    public void SetHUDComponentsEnabled(bool enabled, List<GameObject> components)
    {
        // Null entries are skipped. Objects that carry a UIViewModeHelper are toggled through it;
        // all others are switched with SetActive.
        for (int i = 0; i < components.Count; ++i)
        {
            if (components[i] != null)
            {
                var component = components[i];
                UIViewModeHelper uiComponent = component.GetComponent<UIViewModeHelper>();
                if( uiComponent != null)
                {
                    uiComponent.Toggle(enabled);
                }
                else
                {
                    component.SetActive(enabled);
                }
            }
        }
    }

    public void SetIAPEnabled(bool enabled)
    {
        // Toggles the components only; the button GameObjects stay active.
        coinPurchaseButton.enabled = enabled;
        diamondPurchaseButton.enabled = enabled;

        // Disable the sale banners if IAP disallowed
        if (coinsSaleBanner != null)
        {
            coinsSaleBanner.enabled = enabled;

            if (!enabled)
            {
                // Disabling a banner also hides its content. Enabling it again leaves the content
                // as it is.
                coinsSaleBanner.content.SetActive(false);
            }
        }

        if (diamondsSaleBanner != null)
        {
            diamondsSaleBanner.enabled = enabled;

            if (!enabled)
            {
                diamondsSaleBanner.content.SetActive(false);
            }
        }
    }

    public void SetFriendHUDEnabled(bool enabled)
    {
        for (int i = 0; i < friendHUDTogglable.Count; ++i)
        {
            // Inverted: passing true hides these objects. EnableFriendHUD passes its flag through
            // uninverted.
            friendHUDTogglable[i].SetActive(!enabled);
        }
    }

    public void ResetHud()
    {
        // Currencies tween down to zero, and the fill uses a divisor of 1 so that the 0 XP
        // division stays finite.
        SetCoins(0);
        SetDiamonds(0);
        SetLevelFill(0, 1);
        SetLevelLabel(0);
    }

    public void HUDButtonPressed()
    {
        if (HudButtonPressed != null)
        {
            HudButtonPressed();
        }
    }

    public static string ToFormattedThousands(long value)
    {
        // The N0 format adds the current culture's group separators and no decimals, for example
        // 12345 becomes "12,345" in an English culture.
        return value.ToString("N0");
    }

    void UpdateLeadingSprite(int targetLevel, float targetFill)
    {
        int currLevel;
        // For example, label 4 with target 5 gives a fill of 1. Label 5 with target 5 and fill 0.6
        // gives 0.6. The max-level text gives 0.
        bool foundLevel = int.TryParse(levelLabel.text, out currLevel);

        if (foundLevel)
        {
            if (targetLevel != long.Parse(levelLabel.text))
            {
                levelLeadingSprite.fillAmount = 1;
            }
            else
            {
                levelLeadingSprite.fillAmount = targetFill;
            }
        }
        else
        {
            levelLeadingSprite.fillAmount = 0;
        }
    }

    void MarkNewObjectsForLevel(int level)
    {
        // Selects static items whose level equals the given level and that are visible in the
        // store, also applying a type test. Each one is then flagged as new in the player options.
        IEnumerable<EntityStatic> newObjects = from item in Game.GameServerState.Instance.getStaticData().itemList() where item.Value.getLevel() == level && item.Value.getStoreVisible() && (item.Value.getType() != EntityType.MONSTER || item.Value.getType() != EntityType.STRUCTURE || item.Value.getType() == EntityType.DECORATION) select item.Value;

        List<EntityStatic> newObjectList = newObjects.ToList();

        for (int i = 0; i < newObjectList.Count; ++i)
        {
            GameServerState.Instance.getPlayerOptions().SetEntityNew(newObjectList[i], true);
        }


    }

    public void LaunchTutorial(TutorialSet tutorialSet = null)
    {
        // A previous launcher has its DestroyTutorial called before its GameObject is destroyed,
        // so only one launcher exists at a time.
        if (tutorial != null)
        {
            if(tutorial.GetComponent<TutorialLauncherScript>() != null)
            {
                tutorial.GetComponent<TutorialLauncherScript>().DestroyTutorial();
            }

            Destroy(tutorial);
            tutorial = null;
        }

        // Created as a child of the main UI camera. A null set falls back to introTutorialSet.
        tutorial = NGUITools.AddChild(UICamera.mainCamera.gameObject, tutorialLauncherPrefab);
        tutorial.GetComponent<TutorialLauncherScript>().AttemptInitialization(tutorialSet == null ? introTutorialSet : tutorialSet);
    }

    public void HideGoalsButton()
    {
        // The collider is turned off together with the object.
        goalsButton.GetComponent<BoxCollider>().enabled = false;
        goalsButton.SetActive(false);
    }

    public void ShowGoalsButton()
    {
        goalsButton.GetComponent<BoxCollider>().enabled = true;
        goalsButton.SetActive(true);
    }


    #region PROGRESS BAR
    /// <summary>
    /// Governs progress bar registration and deregistration for tutorial
    /// actions.
    /// </summary>

    public void RegisterProgressBar(UIGameEntity target, ObjectProgressBar progressBar)
    {
        // The first registration for an entity wins and later ones are ignored. Deregistration and
        // lookup are no-ops or return null for unknown entities.
        if (!progressBarLookup.ContainsKey(target))
        {
            progressBarLookup.Add(target, progressBar);
        }
    }

    public void DeregisterProgressBar(UIGameEntity target)
    {
        if (progressBarLookup.ContainsKey(target))
        {
            progressBarLookup.Remove(target);
        }
    }

    public ObjectProgressBar GetProgressBar(UIGameEntity target)
    {
        if (progressBarLookup.ContainsKey(target))
        {
            return progressBarLookup[target];
        }
        else
        {
            return null;
        }
    }

    #endregion


    #region ITEM GAINED

    public GameObject[] ItemGained(GameObject source, IList<InventoryEntity> entities, bool displayQuantity = false, GameObject alternateRoot = null, GameObject target = null)
    {
        // Returns one trail per entity in input order. An entry is null when no flying object was
        // spawned for that entity, for example XP or calls without a source. The event fires once
        // for the whole list.
        GameObject[] trails = new GameObject[entities.Count];
        for (int i = 0; i < entities.Count; ++i)
        {


            trails[i] = GainItem(source, entities[i], displayQuantity, alternateRoot, target);
        }

        HandleItemQuantityModified(entities.ToArray());

        return trails;
    }

    public GameObject ItemGained(GameObject source, InventoryEntity entity, bool displayQuantity = false, GameObject alternateRoot = null, GameObject target = null)
    {
        GameObject trail = GainItem(source, entity, displayQuantity, alternateRoot, target);

        HandleItemQuantityModified(new InventoryEntity[] { entity });

        return trail;
    }

    private GameObject GainItem(GameObject source, InventoryEntity entity, bool displayQuantity = false, GameObject alternateRoot = null, GameObject target = null)
    {
        GameObject trail = null;

        // alternateRoot, when given, replaces collectedItemRoot as the parent of the flying
        // object.
        GameObject itemRoot = (alternateRoot != null) ? alternateRoot : collectedItemRoot;

        if (GameServerStateBase.isCoins(entity))
        {
            AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundGainCoins, AudioManager.SoundContext.ANY);

            // With a source, a flying item travels to the coin label, and its completion callback
            // resyncs coins from the inventory so the label changes when the item arrives. Without
            // a source, the label syncs at once.
            if (source != null)
            {
                GameObject collectedItemGo = NGUITools.AddChild(itemRoot, collectedItemPrefab);
                trail = collectedItemGo;
                CollectedItem collectedItem = collectedItemGo.GetComponent<CollectedItem>();

                collectedItem.TweenCompleted += new CollectedItem.TweenCompletedDelegate(SyncCoins);
                collectedItem.Init(source, coinsLabel.gameObject, entity);

                // A quantity is shown only for counts above 1.
                if (displayQuantity && entity.getCount() > 1)
                {
                    collectedItem.DisplayQuantity();
                }

                UIParticleManager.Instance.SpawnParticleSystem(coinTrailParticles, collectedItemGo);
            }
            else
            {
                SyncCoins(null);
            }
        }
        else if (GameServerStateBase.isDiamonds(entity))
        {
            // The sound context here is MENU, while the coin sound uses ANY.
            AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundGainDiamonds, AudioManager.SoundContext.MENU);

            if (source != null)
            {
                GameObject collectedItemGo = NGUITools.AddChild(itemRoot, collectedItemPrefab);
                trail = collectedItemGo;
                CollectedItem collectedItem = collectedItemGo.GetComponent<CollectedItem>();

                collectedItem.TweenCompleted += new CollectedItem.TweenCompletedDelegate(SyncDiamonds);
                collectedItem.Init(source, diamondLabel.gameObject, entity);

                if (displayQuantity && entity.getCount() > 1)
                {
                    collectedItem.DisplayQuantity();
                }

                UIParticleManager.Instance.SpawnParticleSystem(diamondTrailParticles, collectedItemGo);
            }
            else
            {
                SyncDiamonds(null);
            }
        }
        else if (GameServerStateBase.isXP(entity))
        {
            // XP never spawns a flying object; TweenXp reads the inventory directly.
            TweenXp();
        }
        else if (source != null && target != null && !entity.getStaticData().IconRef.IsNull)
        {
            GameObject collectedItemGo = NGUITools.AddChild(itemRoot, collectedItemPrefab);
            trail = collectedItemGo;
            CollectedItem collectedItem = collectedItemGo.GetComponent<CollectedItem>();

            collectedItem.TweenStarted += new CollectedItem.TweenStartedDelegate(vaultStatus.OnTweenStarted);
            collectedItem.TweenCompleted += new CollectedItem.TweenCompletedDelegate(vaultStatus.OnTweenCompleted);
            collectedItem.Init(source, target, entity);

            if (displayQuantity && entity.getCount() > 1)
            {
                collectedItem.DisplayQuantity();
            }
        }
        else if (entity.getInventoryVisible() && source != null)
        {
            AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundStorageItemAdded, AudioManager.SoundContext.ANY);

            GameObject collectedItemGo = NGUITools.AddChild(itemRoot, collectedItemPrefab);
            trail = collectedItemGo;
            CollectedItem collectedItem = collectedItemGo.GetComponent<CollectedItem>();

            collectedItem.TweenStarted += new CollectedItem.TweenStartedDelegate(vaultStatus.OnTweenStarted);
            collectedItem.TweenCompleted += new CollectedItem.TweenCompletedDelegate(vaultStatus.OnTweenCompleted);
            collectedItem.Init(source, vaultStatus.gameObject, entity);

            if (displayQuantity && entity.getCount() > 1)
            {
                collectedItem.DisplayQuantity();
            }
        }

        return trail;
    }

    /// <summary>
    /// Only coins and diamonds change HUD labels. Every entity is still passed on through
    /// ItemQuantityModified.
    /// </summary>
    public void ItemRemoved(List<InventoryEntity> entities)
    {
        for (int i = 0; i < entities.Count; ++i)
        {
            RemoveItem(entities[i]);
        }

        HandleItemQuantityModified(entities.ToArray());
    }

    public void ItemRemoved(InventoryEntity entity)
    {
        RemoveItem(entity);

        HandleItemQuantityModified(new InventoryEntity[] { entity });
    }

    private void RemoveItem(InventoryEntity entity)
    {
        if (GameServerStateBase.isCoins(entity))
        {
            // Tweens to the inventory count for that entity's ID, so the inventory must already
            // reflect the removal when this runs.
            SetCoins(GameServerState.Instance.getActivePlayer().getInventory().count(entity.getDatabaseID()));
        }
        else if (GameServerStateBase.isDiamonds(entity))
        {
            SetDiamonds(GameServerState.Instance.getActivePlayer().getInventory().count(entity.getDatabaseID()));
        }
    }

    public void EnableLevelUp(bool enable)
    {
        EnableLevelUpMenu = enable;
    }

    private void SyncCoins(CollectedItem item)
    {
        // The item argument is ignored; it exists only to match TweenCompletedDelegate.
        SetCoins(GameServerState.Instance.getActivePlayer().getInventory().count(GameServerStateBase.CoinsID()));
    }

    private void SyncDiamonds(CollectedItem item)
    {
        SetDiamonds(GameServerState.Instance.getActivePlayer().getInventory().count(GameServerStateBase.DiamondsID()));
    }

    private void HandleItemQuantityModified(InventoryEntity[] entities)
    {
        if (ItemQuantityModified != null)
        {
            // The args object is built only when someone is subscribed.
            ItemQuantityModifiedArgs args = new ItemQuantityModifiedArgs();
            args.inventoryEntities = entities;
            ItemQuantityModified(args);
        }
    }
    #endregion

    #region PARTICLE EVENTS
    public void TriggerFavoriteParticles(GameObject source)
    {
        // Converts the source's world position to viewport coordinates on the camera that renders
        // its layer. The z value is then zeroed before the particles spawn.
        var sourceCam = NGUITools.FindCameraForLayer(source.layer);
        var position = sourceCam.WorldToViewportPoint(source.transform.position);
        position = new Vector3(position.x, position.y, 0);
        UIParticleManager.Instance.SpawnParticleSystem(favoriteParticles, position);
    }
    #endregion

    #region GIFT PLACEMENT
    /// <summary>
    /// Holds the gift between BeginPlaceGiftOnIsland and PlaceGiftedObject. It is cleared on a
    /// successful placement or a cancel.
    /// </summary>
    GiftPlacementArgs giftPlacementArgs;

    public class GiftPlacementArgs
    {
        public MailSystem.Mail Mail;
        public MailSystem.Attachment Attachment;
        public int IslandId;
        public string AttachmentId;
    }

    public void BeginPlaceGiftOnIsland(GiftPlacementArgs args)
    {
        giftPlacementArgs = args;

        // The handler is subscribed before the load starts, so it catches this load's completion.
        // An IslandId of 0 selects the core island.
        GameStateManager.Instance.IslandLoadComplete += GiftPlacement_IslandLoadComplete;

        GameStateManager.Instance.LoadIsland(args.IslandId == 0 ? GameServerState.coreIsland().getDatabaseID() : args.IslandId, true);
    }

    private void GiftPlacement_IslandLoadComplete()
    {
        // Removes itself so it runs once for each BeginPlaceGiftOnIsland call.
        GameStateManager.Instance.IslandLoadComplete -= GiftPlacement_IslandLoadComplete;

        CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
        Grid grid = cameraScroller.grid;
        grid.ObjectPlacementSubmission += PlaceGiftedObject;

        if (grid != null && grid.chunks.Length > 0)
        {
            // Creates the gifted item asynchronously on the first chunk. The callback selects it,
            // puts it into moving mode, focuses the camera halfway between minimum and maximum
            // zoom, and shows it.
            StartCoroutine(grid.CreateEntityAtAsync(GameServerState.Instance.getStaticData().getItemByID(giftPlacementArgs.Attachment.dbId), grid.chunks[0], 5, 5, true, true, (UIGameEntity e) => {
                if (e != null)
                {
                    grid.SelectedEntity = e;
                    e.StartMoving();
                    cameraScroller.FocusOn(grid.SelectedEntity, Vector2.zero, (cameraScroller.maxZoom + cameraScroller.minZoom) / 2f, 1);
                    e.Show();
                }
            }));
        }

        // Runs straight away, before the coroutine's callback has created the entity.
        UIManager.Instance.PopAll();
    }

    private void PlaceGiftedObject(Grid.ObjectPlacementArgs e)
    {
        Grid grid = FindObjectOfType<Grid>();

        // The placement builds a mail-collect command from the chunk, grid position and flip,
        // applies the best offer, and validates. An invalid command changes nothing and keeps this
        // handler subscribed, so the next submission comes back here.
        if (e.Confirmed)
        {
            GameMailCollect command = GameServerState.Instance.collectMailItem(giftPlacementArgs.Mail.id, giftPlacementArgs.AttachmentId, e.Chunk.chunkId, e.GridX, e.GridY, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), e.Flipped);

            Game.Shared.Offer bestOffer = GameServerState.Instance.findBestOffer(command, false);
            GameServerState.Instance.applyOffer(command, bestOffer);

            if (GameServerState.Instance.isValidCommand(command, false))
            {
                // The executed command's result is attached to the selected entity before
                // PlaceGameEntity commits it to the grid.
                var worldEntity = (WorldEntity)GameServerState.Instance.specialExecute(command);
                grid.SelectedEntity.InstanceItem = worldEntity;
                grid.PlaceGameEntity();
                grid.ObjectPlacementSubmission -= PlaceGiftedObject;
                giftPlacementArgs = null;

                //only do this stuff on successful place
                if (worldEntity.getStaticData().getType() == EntityType.MONSTER)
                {
                    // Placing a monster also runs a favorites refresh through the same offer,
                    // validate and execute sequence.
                    GameEntityRefreshFavorite favoriteCommand = GameServerState.Instance.refreshFavorites();

                    Game.Shared.Offer offer = GameServerState.Instance.findBestOffer(favoriteCommand, false);
                    GameServerState.Instance.applyOffer(favoriteCommand, offer);

                    Game.Shared.Command.ServerCommand.ValidationCode v = GameServerState.Instance.commandValidate(favoriteCommand);
                    if (v == Game.Shared.Command.ServerCommand.ValidationCode.NO_VALIDATION_ISSUE)
                    {
                        GameServerState.Instance.commandExecute(favoriteCommand);
                    }
                }
            }
        }
        else
        {
            // Cancel removes the moving entity and drops the handler and the stored gift.
            grid.DestroyMovingEntity();
            grid.ObjectPlacementSubmission -= PlaceGiftedObject;
            giftPlacementArgs = null;
        }
    }
    #endregion

    #region TELEPORT MONSTER
    /// <summary>
    /// Held between TeleportMonster and PlaceTeleportedMonster, and cleared on success or cancel.
    /// </summary>
    Structure teleporter;
    Game.Monster teleportingMonster;

    public void TeleportMonster(Structure teleporter, Monster monster, int islandId)
    {
        this.teleporter = teleporter;
        this.teleportingMonster = monster;

        GameStateManager.Instance.IslandLoadComplete += TeleportMonster_IslandLoadComplete;

        GameStateManager.Instance.LoadIsland(islandId, true);
    }

    private void TeleportMonster_IslandLoadComplete()
    {
        GameStateManager.Instance.IslandLoadComplete -= TeleportMonster_IslandLoadComplete;

        CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
        Grid grid = cameraScroller.grid;
        grid.ObjectPlacementSubmission += PlaceTeleportedMonster;

        UIGameEntity entity;
        // If the monster already has an entity on the loaded island, that entity is lifted and
        // moved to local x,z of 5. Otherwise a new entity is created asynchronously and bound to
        // the monster instance.
        if (grid.IslandEntityMap.TryGetValue(teleportingMonster.getInstanceId(), out entity))
        {
            grid.LiftGameEntity(entity);
            grid.MovingEntity.transform.localPosition = new Vector3(5f, grid.MovingEntity.transform.localPosition.y, 5f);
            cameraScroller.FocusOn(grid.MovingEntity.GetComponent<UIGameEntity>(), Vector2.zero, (cameraScroller.maxZoom + cameraScroller.minZoom) / 2f, 1);
        }
        else
        {
            if (grid != null && grid.chunks.Length > 0)
            {
                StartCoroutine(grid.CreateEntityAtAsync(teleportingMonster.getStaticData(), grid.chunks[0], 5, 5, true, false, (UIGameEntity e) => {
                    if (e != null)
                    {
                        e.InstanceItem = teleportingMonster;
                        grid.SelectedEntity = e;
                        e.StartMoving();
                        cameraScroller.FocusOn(grid.SelectedEntity, Vector2.zero, (cameraScroller.maxZoom + cameraScroller.minZoom) / 2f, 1);
                    }
                }));
            }
        }
        Debug.Log("GameEntity created.");
    }

    private void PlaceTeleportedMonster(Grid.ObjectPlacementArgs e)
    {
        Grid grid = FindObjectOfType<Grid>();

        if (e.Confirmed)
        {
            // Builds the teleport collect command for the current island and the chosen cell, then
            // applies the best offer before validating.
            var command = GameServerState.Instance.teleportCollect(teleporter, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), e.Chunk.chunkId, e.GridX, e.GridY, e.Flipped);

            Game.Shared.Offer bestOffer = GameServerState.Instance.findBestOffer(command, false);
            GameServerState.Instance.applyOffer(command, bestOffer);

            if (GameServerState.Instance.isValidCommand(command, false))
            {
                // Rewards are read before execution, and the entity is placed on the grid after
                // execution.
                IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(command);
                GameServerState.Instance.commandExecute(command);
                grid.PlaceGameEntity();
                // Called with a null source, so currencies resync immediately and no trails are
                // spawned.
                UIManager.Instance.hud.ItemGained(null, rewards);
                grid.ObjectPlacementSubmission -= PlaceTeleportedMonster;
                teleporter = null;
                teleportingMonster = null;

                // The reward list is handed back only after ItemGained and its event have finished
                // with it.
                GameServerState.ReturnInventoryEntityList(rewards, true);
            }
        }
        else
        {
            grid.DestroyMovingEntity();
            grid.ObjectPlacementSubmission -= PlaceTeleportedMonster;
            teleporter = null;
            teleportingMonster = null;
        }
    }
    #endregion


    void GameStateManager_IslandLoadComplete()
    {
        // Every island load resets the context bar to its default state.
        contextbar_.ShowDefault();
    }

    public void ClearAttachedEntities()
    {
        foreach (UIGameEntity entity in progressBarLookup.Keys)
        {
            // Destroys each bar's GameObject and then empties the lookup.
            Destroy(progressBarLookup[entity].gameObject);
        }
        progressBarLookup.Clear();

        while(notificationIconRoot.transform.childCount > 0)
        {
            // Always takes the first child. The loop ends only because each destroyed child leaves
            // the root's child list immediately.
            NGUITools.Destroy(notificationIconRoot.transform.GetChild(0).gameObject);
        }
    }

    public void SetViewModeEnabled(bool enabled)
    {
        List<GameObject> componentsInScope = viewModeTogglable;
        // While visiting, friend HUD objects are left out so that view mode does not change them.
        if (GameServerState.Instance.isVisiting())
        {
            componentsInScope = viewModeTogglable.Except(friendHUDTogglable).ToList();
        }

        // Inverted: entering view mode hides these objects, and leaving it shows them again.
        SetHUDComponentsEnabled(!enabled, componentsInScope);

        if (ViewModeStatusChanged != null)
        {
            ViewModeStatusChanged(enabled);
        }

        CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
        if (enabled)
        {
            //Pop all the menus
            UIManager.Instance.PopAll();

            if (cameraScroller != null && cameraScroller.grid != null)
            {
                cameraScroller.grid.DeselectEntity();
            }
            contextbar_.Disable();

            if (cameraScroller != null && cameraScroller.grid != null)
            {
                cameraScroller.grid.SetSelectionContext(viewSelectionContext);
            }

            //Hide active notification icons
            fadeOutNotificationIcons();
            fadeOutProgressBars("view");
        }
        else
        {
            contextbar_.Enable();

            // Leaving view mode sends a free quest event through the offer, validate and execute
            // sequence, and runs it only when it validates without issues.
            GameFreeQuestEvent questEvent = GameServerState.Instance.freeQuestEvent(39);
            Game.Shared.Offer questOffer = GameServerState.Instance.findBestOffer(questEvent, false);
            GameServerState.Instance.applyOffer(questEvent, questOffer);
            if (GameServerState.Instance.commandValidate(questEvent) == ServerCommand.ValidationCode.NO_VALIDATION_ISSUE)
            {
                GameServerState.Instance.commandExecute(questEvent);
            }

            if (cameraScroller != null && cameraScroller.grid != null)
            {
                cameraScroller.grid.SetSelectionContext(null);
            }

            //Show notification icons
            fadeInNotificationIcons();
            fadeInProgressBars("view");
        }
    }

    public bool ViewModeEnabled()
    {
        // The state lives on the button; this class does not track it.
        return viewModeButton.ViewModeEnabled;
    }

    public void EnableFriendHUD(bool enable)
    {
        SetHUDComponentsEnabled(enable, friendHUDTogglable);
        contextbar_.ShowDefault();
        // Showing the friend HUD hides the world element root, and hiding it shows the root again.
        UIWorldElementRoot.SetActive(!enable);
    }

    public void SendPlayerLevelUpEvent(int level)
    {
        if (PlayerLevelUp != null)
        {
            PlayerLevelUp(level);
        }

        // Also forwards the level to the events class's SetUserLevel, even when nobody is
        // subscribed to PlayerLevelUp.
        SOLVEDEXTapjoyEvents.SetUserLevel(level);
    }

    public void RegisterNotificationIcon(UIGameEntity gameEntity, NotificationIcon notification)
    {
        // Only the first registration for an entity is kept.
        if (!notificationIconLookup.ContainsKey(gameEntity))
        {
            notificationIconLookup[gameEntity] = notification;
        }
    }

    public void DeregisterNotificationIcon(UIGameEntity gameEntity)
    {
        if (notificationIconLookup.ContainsKey(gameEntity))
        {
            notificationIconLookup.Remove(gameEntity);
        }
    }

    public NotificationIcon GetNotificationIconForEntity(UIGameEntity gameEntity)
    {
        if (notificationIconLookup.ContainsKey(gameEntity))
        {
            return notificationIconLookup[gameEntity];
        }
        else
        {
            return null;
        }
    }

    public void SyncXPAndCurrencies()
    {
        // Currencies tween to their inventory counts, while XP snaps without animation.
        SetDiamonds(GameServerState.Instance.getPlayerInventory().count(GameServerStateBase.DiamondsID()));
        SetCoins(GameServerState.Instance.getPlayerInventory().count(GameServerStateBase.CoinsID()));
        SetXpImmediate();
    }

    private void fadeOutNotificationIcons()
    {
        fadeNotifications(false);
    }

    private void fadeInNotificationIcons()
    {
        fadeNotifications(true);
    }

    public void fadeNotifications(bool vis)
    {
        // Works on a snapshot of the icons taken when it is called.
        List<NotificationIcon> icons = notificationIconLookup.Values.ToList();

        for (int i = 0; i < icons.Count; ++i)
        {
            if (vis)
            {
                icons[i].FadeIn();
            }
            else
            {
                icons[i].FadeOut();
            }
        }
    }

    private void fadeOutProgressBars(string reason)
    {
        fadeProgressBars(false, reason);
    }

    private void fadeInProgressBars(string reason)
    {
        fadeProgressBars(true, reason);
    }

    private void fadeProgressBars(bool vis, string reason)
    {
        // Works on a snapshot of the registered bars. The reason is passed on to each bar's fade.
        List<ObjectProgressBar> bars = progressBarLookup.Values.ToList();

        for (int i = 0; i < bars.Count; ++i)
        {
            if (vis)
            {
                bars[i].FadeIn(reason);
            }
            else
            {
                bars[i].FadeOut(reason);
            }
        }
    }

    public void HideViewModeButton()
    {
        viewModeButton.gameObject.SetActive(false);
    }

    public void ShowViewModeButton()
    {
        viewModeButton.gameObject.SetActive(true);
    }

    #region CURRENCY TWEEN VALUES

    /// <summary>
    /// GetCurrentValue lerps from startValue to endValue over TWEEN_TIME ms of server time. For
    /// example, 100 to 600 at 500 ms gives 350. Once the time is up it invalidates startTime and
    /// returns endValue. Because this is a struct, that reset persists only when the method is
    /// called on the stored field, not on a copy.
    /// </summary>
    public struct CurrencyTweenValues
    {
        public long startValue;
        public long endValue;
        public ServerTime startTime;

        public const long TWEEN_TIME = 1000;

        public long GetCurrentValue()
        {
            float elapsedTime = (float)(startTime.elapsedTime(GameServerState.Instance.getTime())) / (float)TWEEN_TIME;
            if (elapsedTime >= 1f)
            {
                startTime = ServerTime.InvalidTime();
                return endValue;
            }
            else 
            {
                return (long) Mathf.Lerp(startValue, endValue, elapsedTime);
            }
        }
    }
    #endregion

    #region XP TWEEN VALUES

    /// <summary>
    /// Read and written by TweenXp and Update. Because it is a struct held in a field, those
    /// methods change the field directly.
    /// </summary>
    public struct XpTweenValues
    {
        public int newLevel;
        public float percentComplete;
        public float startCompletion;
        public ServerTime startTime;
        public const long TWEEN_TIME = 1000;
        public const long TWEEN_DELAY = 1000;
        
    }
    #endregion
}
