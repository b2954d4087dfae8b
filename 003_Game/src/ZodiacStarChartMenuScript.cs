/*
 * Runs the zodiac star chart screen. Once a chart is set it fades its HUD in, then shows the time
 * left on the board and the login-day streak and lets the player roll dice to move along the
 * chart. RollDice and UpdateSpinCommand need starChart, which SetStarChart assigns, and the roll
 * button and expiry handling need zodiacMinigame. RollDice picks a valid spin command or asks to
 * buy the missing currency with diamonds, executes the command and passes the loot to the dice
 * roller. The roller's move and finish events then advance the chart and re-enable the button.
 * UpdateSpinCommand keeps SpinCommand current and raises OnSpinCommandUpdated.
 */
using UnityEngine;
using System.Collections;
using Game;
using Game.Shared;
using Game.Shared.Command;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ZodiacStarChartMenuScript : MenuScript
{
    public delegate void OnSpinCommandUpdatedDelegate(ServerCommand spinCommand);
    /// <summary>
    /// Raised each time UpdateSpinCommand settles on a command, and carries either the spin command
    /// or a buy-missing command that wraps it.
    /// </summary>
    public event OnSpinCommandUpdatedDelegate OnSpinCommandUpdated;

    #region Editor Variables
    // Hud variables
    public ZodiacLoginDayWidget loginWidget;
    public ZodiacDiceRoller diceRoller;
    public ZodiacDieRollsOwned dieRollsOwnedCounter;
    public UILabel daysRemainingLabel;
    public UILabel starChartTitleLabel;
    public Animator revealAnimation;

    public UIButton rollButton;
    public UIWidget expiredMessage;

    public SpinPriceAttachment spinPriceAttachment;

    /// <summary>
    /// These widgets stay at zero alpha until a chart is set, then fade in.
    /// </summary>
    public UIWidget[] hideOnLoad;

    public UI2DSprite loadingSpinner;

    [HideInInspector]
    public ZodiacStarChart starChart;

    [HideInInspector]
    public ZodiacMiniGame zodiacMinigame;

    #endregion

    #region Private members

    /// <summary>
    /// The last command picked by UpdateSpinCommand: either a spin or a buy-missing command
    /// wrapping one.
    /// </summary>
    ServerCommand spinCommand;
    public ServerCommand SpinCommand { get { return spinCommand; } }

    #endregion

    #region Private members

    /// <summary>
    /// Armed only for an unfinished chart. Update clears it the first time it finds the board past
    /// its expiry, so the buyout opens once.
    /// </summary>
    bool checkBoardExpiry = false;
    /// <summary>
    /// Kept so OnDestroy can stop the fade if the menu closes first.
    /// </summary>
    Coroutine uiVisibilityRoutine;

    #endregion

    #region MenuScript Overrides
    protected override void Awake()
    {
        starChartTitleLabel.text = string.Empty;
        daysRemainingLabel.text = string.Empty;
        revealAnimation.gameObject.SetActive(false);
        // The fade coroutine starts here and waits for SetStarChart.
        uiVisibilityRoutine = StartCoroutine(ChartLoadingCo());
    }

    protected override void Start()
    {
        // Hides the HUD parts marked as zodiac-togglable; OnDestroy turns them back on.
        UIManager.Instance.hud.SetHUDComponentsEnabled(false, UIManager.Instance.hud.zodiacHUDTogglable);
    }

    private IEnumerator ChartLoadingCo()
    {
        foreach (UIWidget widget in hideOnLoad)
        {
            widget.alpha = 0;
        }

        // Checks every frame until SetStarChart assigns a chart.
        while (starChart == null)
            yield return null;

        float fadeInTime = .3f;
        float time = 0;
        while (time < fadeInTime)
        {
            time += Time.deltaTime;
            // Linear fade: 0.15 s into the 0.3 s fade every widget is at alpha 0.5, and Clamp01
            // caps the last frame at 1.
            float alphaPct = Mathf.Clamp01(time / fadeInTime);
            foreach (UIWidget widget in hideOnLoad)
            {
                widget.alpha = alphaPct;
            }
            yield return null;
        }

        loadingSpinner.gameObject.SetActive(false);
    }
    public override void Init()
    {
        ScaleToScreen();

        this.diceRoller.OnMoveCollected += diceRoller_OnMoveCollected;
        this.diceRoller.OnDiceAnimationFinished += diceRoller_OnDiceAnimationFinished;

        // Places the roll button 50 units above the context bar's origin, converted into this
        // menu's local y, and matches the button's scale to the UIManager root's scale.
        rollButton.transform.localPosition = new Vector3(0, base.transform.InverseTransformPoint(UIManager.Instance.hud.contextbar_.transform.TransformPoint(0, 50, 0)).y, 0);
        rollButton.transform.localScale = base.transform.InverseTransformVector(UIManager.Instance.transform.TransformVector(Vector3.one));

        spinPriceAttachment.Refresh();
    }

    public void SetStarChart(ZodiacStarChart starChart)
    {
        loadingSpinner.gameObject.SetActive(false);

        this.starChart = starChart;
        checkBoardExpiry = !starChart.ReachedEnd;
        // The next-chart button is changed only when the active or queued context-bar context
        // contains it, and it is enabled only after the chart has reached its end.
        if ((UIManager.Instance.hud.contextbar_.ActiveContext != null && UIManager.Instance.hud.contextbar_.ActiveContext.ContainsButton("ContextButton_Zodiac_NextChart")) ||
            (UIManager.Instance.hud.contextbar_.QueuedContext != null && UIManager.Instance.hud.contextbar_.QueuedContext.ContainsButton("ContextButton_Zodiac_NextChart")))
        {
            UIManager.Instance.hud.contextbar_.SetButtonEnabled("ContextButton_Zodiac_NextChart", !(starChart.ReachedEnd));
        }
        this.starChartTitleLabel.text = SOLVEDEXLocalization.Instance.getString(starChart.StaticData.getName());
        this.loginWidget.Init(starChart.StaticData.getDatabaseID());
        loginWidget.OnFreeSpinActive += loginWidget_OnFreeSpinActive;

        // Removing the handler first stops it from being added twice, since Init also subscribes
        // it.
        this.diceRoller.OnMoveCollected -= diceRoller_OnMoveCollected;
        this.diceRoller.OnMoveCollected += diceRoller_OnMoveCollected;

        UpdateSpinCommand();
        SetRollButtonEnabled(true);
    }

    void Update()
    {
        SpinnerBoardProgress progress = GameServerState.Instance.getActivePlayer().getActiveBoardProgress();
        if (progress != null)
        {
            //Update daily bonuses
            if (progress.getBoardExpiry().isValid() && GameServerState.Instance.getTime().isAfter(progress.getBoardExpiry()) == false)
            {
                // Milliseconds left until the board expires.
                long timeToExpire = GameServerState.Instance.getTime().elapsedTime(progress.getBoardExpiry());
                System.TimeSpan remaining = System.TimeSpan.FromMilliseconds(timeToExpire);
                // With at least one whole day left, the label also counts the current partial day,
                // so 2 days and 5 hours shows as 3 days. Under a day, the remaining time is shown
                // in hours.
                if (remaining.Days > 0)
                {
                    daysRemainingLabel.text = Regex.Replace(SOLVEDEXLocalization.Instance.getString("STAR_CHART_LABEL_DAYS_REMAINING"), "{DAYS}", (remaining.Days + 1).ToString());
                }
                else
                {
                    daysRemainingLabel.text = Regex.Replace(SOLVEDEXLocalization.Instance.getString("STAR_CHART_LABEL_TIME_REMAINING"), "{TIME}", UnityCommon.Util.Utils.FormatTimeHours((long)remaining.TotalSeconds));
                }
            }
            else
            {
                // When the board has expired or has no valid expiry, the label shows zero time.
                // Once per armed chart, the expired-chart context is then queued and the board
                // buyout opens.
                daysRemainingLabel.text = Regex.Replace(SOLVEDEXLocalization.Instance.getString("STAR_CHART_LABEL_TIME_REMAINING"), "{TIME}", UnityCommon.Util.Utils.FormatTimeHours(0));
                if (checkBoardExpiry)
                {
                    checkBoardExpiry = false;
                    UIManager.Instance.hud.contextbar_.QueueContext(this.gameObject, null, zodiacMinigame.expiredChartContext);
                    zodiacMinigame.DisplayBoardBuyout();
                }
            }
            int consecutiveLoginDay = GameServerState.Instance.getActivePlayer().getConsecutiveDays(GameServerState.Instance.getTime());
            // Animates the login widget whenever its day differs from the player's
            // consecutive-login count, so the streak catches up while the menu stays open.
            if (loginWidget.CurrentDay != consecutiveLoginDay)
            {
                loginWidget.AnimateToDay(consecutiveLoginDay);
            }
        }
    }

    public void AnimateDayTo(int day)
    {
        loginWidget.AnimateToDay(day);
    }

    public override void Pop()
    {
        base.Pop();
        TransitionComplete();

        // If there is no current island, the context bar is disabled as this menu closes.
        if (GameStateManager.Instance.GetCurrentIsland() == null)
        {
            UIManager.Instance.hud.contextbar_.Disable();
        }
    }

	public void RollDice()
	{
        // Tries spin variant 0 first and then variant 1; rawCommand holds whichever command may be
        // executed.
        GameBonusSpin spinCommand = GameServerState.Instance.bonusSpin(starChart.StaticData.getDatabaseID(), 0);
        ServerCommand rawCommand = spinCommand;
        GameServerState.Instance.applyOffer(spinCommand, GameServerState.Instance.findBestOffer(spinCommand));
        if (GameServerState.Instance.isValidCommand(spinCommand) == false)
        {
            spinCommand = GameServerState.Instance.bonusSpin(starChart.StaticData.getDatabaseID(), 1);
            GameServerState.Instance.applyOffer(spinCommand, GameServerState.Instance.findBestOffer(spinCommand));
            rawCommand = spinCommand;
            if (GameServerState.Instance.isValidCommand(spinCommand) == false)
            {
                // Neither variant is valid, so the missing currency is priced in diamonds and the
                // player is asked to confirm. The error sound plays as the popup opens.
                GameDiamondsBuyMissing buyMissingCommand = GameServerState.Instance.diamondBuyMissing(spinCommand);
                Offer buyMissingOffer = GameServerState.Instance.findBestOffer(buyMissingCommand);
                GameServerState.Instance.applyOffer(buyMissingCommand, buyMissingOffer);
                string dText = SOLVEDEXLocalization.Instance.getString("STAR_CHART_BUY_MISSING");
                Regex regex = new Regex("{DIAMOND_QUANTITY}");
                dText = regex.Replace(dText, GameServerState.Instance.commandDiamondCost(spinCommand).ToString());
                GameObject buyConfirmationPopup = UIManager.Instance.DisplayBuyMaterials(dText , spinCommand);
                GameServerState.SendMetricEvent("buy_missing", new string[] { "reason", "spin" });
                buyConfirmationPopup.GetComponent<BuyMaterialsConfirmationScript>().SetCallback((confirmed) =>
                {
                    if (confirmed == true)
                    {
                        // On confirmation, the buy-missing command replaces the spin as the
                        // command to execute.
                        rawCommand = buyMissingCommand;
                        ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(rawCommand);
                        if (code == ServerCommand.ValidationCode.OK)
                        {
                            List<LootBagItem> peek = spinCommand.peekSpinResults(GameServerState.Instance.getActivePlayer());
                            List<InventoryEntity> preCost = GameServerState.Instance.commandCost(rawCommand);
                            IList<InventoryEntity> preRewards = GameServerState.Instance.commandReward(rawCommand);
                            // Costs and rewards are read before commandExecute changes the
                            // inventory. The HUD is set to the diamond and coin totals after the
                            // cost, and any other cost items are shown as removed.
                            for (int i = 0; i < preCost.Count; i++)
                            {
                                if (preCost[i].getDatabaseID() == GameServerState.DiamondsID())
                                {
                                    UIManager.Instance.hud.SetDiamonds(GameServerState.Instance.getPlayerInventory().count(GameServerState.DiamondsID()) - preCost[i].getCount());
                                }
                                else if (preCost[i].getDatabaseID() == GameServerState.CoinsID())
                                {
                                    UIManager.Instance.hud.SetCoins(GameServerState.Instance.getPlayerInventory().count(GameServerState.CoinsID()) - preCost[i].getCount());
                                }
                                else
                                {
                                    UIManager.Instance.hud.ItemRemoved(preCost[i]);
                                }
                            }
                            GameServerState.Instance.commandExecute(rawCommand);
                            diceRoller.RollDice(preRewards);
                            SetRollButtonEnabled(false);

                            UpdateSpinCommand();
                            GameServerState.ReturnInventoryEntityList(preRewards);
                        }
                        else
                        {
                            // Insufficient currency opens the currency purchase popup; any other
                            // failure shows a notification keyed by "ERROR_" plus the code name.
                            if (code == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)
                                UIManager.Instance.DisplayBuyCurrency("ERROR_" + code.ToString(), rawCommand);
                            else
                                UIManager.Instance.DisplayNotification("ERROR_" + code.ToString());
                            UpdateLoginWidget();
                            AudioManager.PlaySound(AllData.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
                        }
                    }
                });
                AudioManager.PlaySound(AllData.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
            }
        }
        // After the buy-missing branch, rawCommand is still the refused variant 1 spin, so this
        // block runs only for a spin that passed validation.
        if (GameServerState.Instance.isValidCommand(rawCommand))
        {
            List<LootBagItem> peek = spinCommand.peekSpinResults(GameServerState.Instance.getActivePlayer());
            IList<InventoryEntity> loot = GameServerState.Instance.commandReward(rawCommand);
            List<InventoryEntity> consumed = GameServerState.Instance.commandCost(rawCommand);

            var spinType = GameServerState.Instance.getStaticData().getPlayerStaticState().getSpinnerSpin();
            // Spin-type rewards are removed from the loot the dice roller shows, and their counts
            // are added up: rewards of 1 and 2 give 3.
            var spinRewards = GetAllRewardsOfType(spinType, loot);
            int overflowPrevention = 0;
            if (spinRewards != null)
            {
                for (int i = 0; i < spinRewards.Count; i++)
                {
                    overflowPrevention += (int)spinRewards[i].getCount();
                    loot.Remove(spinRewards[i]);
                }
            }
            InventoryEntity overFlowEntity = (overflowPrevention > 0) ? new InventoryEntity(spinType.getDatabaseID(), overflowPrevention) : null;
            // When spins were won, the price attachment and the die counter stop updating until
            // the login widget animation finishes, and then both refresh.
            if (overFlowEntity != null && spinPriceAttachment != null)
            {
                spinPriceAttachment.AllowUpdate = false;
                dieRollsOwnedCounter.AllowUpdate = false;
            }
            GameServerState.Instance.commandExecute(rawCommand);
            // The cost was read before execution and is now reported to the HUD as removed items.
            UIManager.Instance.hud.ItemRemoved(consumed);

            diceRoller.RollDice(loot);
            SetRollButtonEnabled(false);

            // Recomputed after execution, because the spend can change which variant passes
            // validation.
            UpdateSpinCommand();

            int consecutiveLoginDay = GameServerState.Instance.getActivePlayer().getConsecutiveDays(GameServerState.Instance.getTime());
            AnimateLoginWidget(consecutiveLoginDay, () =>
            {
                if (spinPriceAttachment != null)
                {
                    spinPriceAttachment.Refresh();
                    spinPriceAttachment.Emphasize();
                    spinPriceAttachment.AllowUpdate = true;
                }
                if (dieRollsOwnedCounter != null)
                {
                    dieRollsOwnedCounter.Refresh();
                    dieRollsOwnedCounter.AllowUpdate = true;
                }
            });

            GameServerState.ReturnInventoryEntityList(loot);
        }
	}

    private List<InventoryEntity> GetAllRewardsOfType(EntityStatic entityStatic, IList<InventoryEntity> inventoryEntities)
    {
        // Compares static data by reference and returns an empty list when nothing matches.
        List<InventoryEntity> output = new List<InventoryEntity>();

        foreach (InventoryEntity ie in inventoryEntities)
        {
            if (ie.getStaticData() == entityStatic)
            {
                output.Add(ie);
            }
        }
        return output;
    }

    void UpdateSpinCommand()
    {
        // Uses variant 0 if it is valid. Otherwise it uses variant 1 if that validates OK, or a
        // buy-missing command for variant 1 on INSUFFICIENT_CURRENCY. Any other code keeps the
        // previous SpinCommand and raises no event.
        GameBonusSpin commandSpin = GameServerState.Instance.bonusSpin(starChart.StaticData.getDatabaseID(), 0);
        Offer commandOffer = GameServerState.Instance.findBestOffer(commandSpin);
        GameServerState.Instance.applyOffer(commandSpin, commandOffer);
        if (GameServerState.Instance.isValidCommand(commandSpin))
        {
            spinCommand = commandSpin;
            TriggerSpinCommandUpdated();
        }
        else
        {
            commandSpin = GameServerState.Instance.bonusSpin(starChart.StaticData.getDatabaseID(), 1);
            commandOffer = GameServerState.Instance.findBestOffer(commandSpin);
            GameServerState.Instance.applyOffer(commandSpin, commandOffer);
            ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(commandSpin);
            if (code == ServerCommand.ValidationCode.OK)
            {
                spinCommand = commandSpin;
                TriggerSpinCommandUpdated();
            }
            else if (code == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)
            {
                GameDiamondsBuyMissing buyMissingCommand = GameServerState.Instance.diamondBuyMissing(commandSpin);
                Offer buyMissingOffer = GameServerState.Instance.findBestOffer(buyMissingCommand);
                GameServerState.Instance.applyOffer(buyMissingCommand, buyMissingOffer);
                spinCommand = buyMissingCommand;
                TriggerSpinCommandUpdated();
            }
        }
    }

    private void TriggerSpinCommandUpdated()
    {
        // Does nothing when no one has subscribed.
        if (OnSpinCommandUpdated != null)
        {
            OnSpinCommandUpdated(spinCommand);
        }
    }

    void diceRoller_OnMoveCollected(int numSpaces)
    {
        // Each move the dice roller collects advances the chart by that many spaces.
        this.starChart.TraversalStepForward(numSpaces);
    }

    void diceRoller_OnDiceAnimationFinished()
    {
        // Re-enabling still passes through the expiry and end-of-board checks in
        // SetRollButtonEnabled.
        SetRollButtonEnabled(true);
    }

    void AnimateLoginWidget(int day, System.Action cb)
    {
        loginWidget.AnimateToDay(day, cb);
    }
    
    void UpdateLoginWidget()
    {
        loginWidget.UpdateLoginWidget(starChart.StaticData.getDatabaseID());
    }

    void loginWidget_OnFreeSpinActive()
    {
        // When a free spin becomes active, command selection runs again so listeners see the
        // change.
        UpdateSpinCommand();
    }

    void OnDestroy()
    {
        diceRoller.OnMoveCollected -= diceRoller_OnMoveCollected;
        diceRoller.OnDiceAnimationFinished -= diceRoller_OnDiceAnimationFinished;
        loginWidget.OnFreeSpinActive -= loginWidget_OnFreeSpinActive;
        if(uiVisibilityRoutine != null)
        {
            // Stops the fade if it is still waiting for a chart when the menu is destroyed.
            StopCoroutine(uiVisibilityRoutine);
            uiVisibilityRoutine = null;
        }
        // Restores the HUD parts hidden in Start and resyncs the XP and currency displays.
        UIManager.Instance.hud.SetHUDComponentsEnabled(true, UIManager.Instance.hud.zodiacHUDTogglable);
        UIManager.Instance.hud.SyncXPAndCurrencies();
    }

    void SetRollButtonEnabled(bool enabled)
    {
        // The button is hidden when the board's expiry time has passed or the player is on or past
        // the last square; on a 20-square board, position 19 hides it. The expired message shows
        // only in the first case.
        if (zodiacMinigame.SpinnerBoardProgress.getBoardExpiry().getLong() < GameServerState.Instance.getTime().getLong() ||
            zodiacMinigame.SpinnerBoardProgress.getPosition() >= zodiacMinigame.SpinnerBoardProgress.getStaticData().boardLength - 1)
        {
            rollButton.gameObject.SetActive(false);
            rollButton.enabled = false;
            rollButton.SetState(UIButtonColor.State.Disabled, true);
            if (zodiacMinigame.SpinnerBoardProgress.getBoardExpiry().getLong() < GameServerState.Instance.getTime().getLong())
            {
                expiredMessage.gameObject.SetActive(true);
            }
            else
            {
                expiredMessage.gameObject.SetActive(false);
            }
        }
        else
        {
            rollButton.gameObject.SetActive(true);
            rollButton.enabled = enabled;
            // Otherwise the button is shown, and its enabled state and appearance follow the
            // argument.
            rollButton.SetState(enabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);
            expiredMessage.gameObject.SetActive(false);
        }
    }
    #endregion
}
