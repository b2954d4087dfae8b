/*
 * Drives the airship landing pad. Each Poll tries to collect a finished craft queue through the
 * game server state, then refreshes the cached order and writes its remaining seconds and active
 * state into the path Animator. The recipe at the head of the crafting queue decides the
 * behaviour: the docking recipe lets the base class show the progress bar and the speed-up button,
 * and any other recipe removes the bar and disables speed-up. Selecting the pad opens the reward
 * menu when an order-complete command validates, and the airship menu otherwise. Visits get an
 * info-only context or an unlock tooltip. Sounds follow the skyboat arrival and departure events,
 * which are subscribed in Awake and removed in CleanUp.
 */
using UnityEngine;
using UnityCommon.Anim2D;
using Sirenix.OdinInspector;

//--------------------------------------------------------------------------------
public class UIAirship : UIStructure
//--------------------------------------------------------------------------------
{
	/// <summary>
	/// Calls UpdateActiveOrder only while the cache is null. It can still return null when the
	/// server has no order or the order's timer is inactive outside a visit.
	/// </summary>
	public Game.Quest ActiveOrder
	{
		get
		{
			if(activeOrder == null)
			{
				UpdateActiveOrder();
			}

			return activeOrder;
		}
	}

	/// <summary>
	/// SelectedContext picks one of these. It returns infoOnlyContext while visiting,
	/// airshipWaitingContext while the docking recipe heads the queue, and airshipActiveContext
	/// otherwise. DisplayMenu also queues airshipVisitingContext during a visit.
	/// </summary>
	[ShowInInspector, AssetsOnly]
	public Game.ContextStatic airshipWaitingContext;
	[ShowInInspector, AssetsOnly]
	public Game.ContextStatic airshipVisitingContext;
	[ShowInInspector, AssetsOnly]
	public Game.ContextStatic airshipActiveContext;
	[ShowInInspector, AssetsOnly]
	public Game.ContextStatic infoOnlyContext;
	/// <summary>
	/// Poll writes the InitialLoad, OrderSecondsRemaining and HasActiveOrder parameters on this
	/// Animator. Awake falls back to the Animator on the same GameObject when none is assigned.
	/// </summary>
	[ShowInInspector]
	public Animator airshipPathAnimator;
	[ShowInInspector]
	public Transform progressBarRoot = null;
	[ShowInInspector]
	public AudioSource towerAudioSource = null;
	[ShowInInspector]
	public AudioClip arrivalSfx = null;
	[ShowInInspector]
	public AudioClip departureSfx = null;
	[ShowInInspector]
	public SkyboatEventTriggers eventTriggers;
	[ShowInInspector]
	public AnimRenderer2D landingPadAnimRenderer;

	/// <summary>
	/// Cached order, shared by ActiveOrder, HasActiveOrder, Poll and both menus. UpdateActiveOrder
	/// and RequestNewOrder overwrite it.
	/// </summary>
	private Game.Quest activeOrder;
	private bool transitioning = true;
	private int transitionDepth = 4000;
	/// <summary>
	/// Stays true until the end of the first Poll, so that first Poll can clear the InitialLoad
	/// animator flag only through grid sync.
	/// </summary>
	private bool initialLoad = true;

	//--------------------------------------------------------------------------------
	protected override void Awake()
	//--------------------------------------------------------------------------------
	{
		base.Awake();
		
		if(airshipPathAnimator == null)
		{
			airshipPathAnimator = GetComponent<Animator>();
		}

		// eventTriggers must be assigned before Awake runs, because the subscriptions dereference
		// it.
		eventTriggers.OnSkyboatArrived += eventTriggers_OnSkyboatArrived;
		eventTriggers.OnSkyboatDeparted += eventTriggers_OnSkyboatDeparted;
	}

	//--------------------------------------------------------------------------------
	public override void CleanUp()
	//--------------------------------------------------------------------------------
	{
		// Mirrors the subscriptions made in Awake, so the triggers stop calling into a structure
		// that has been cleaned up.
		eventTriggers.OnSkyboatArrived -= eventTriggers_OnSkyboatArrived;
		eventTriggers.OnSkyboatDeparted -= eventTriggers_OnSkyboatDeparted;

		base.CleanUp();
	}

	//--------------------------------------------------------------------------------
	void eventTriggers_OnSkyboatArrived()
	//--------------------------------------------------------------------------------
	{
		// Arrival and departure share one AudioSource. The clip is swapped before Play, and Play
		// restarts the source with whichever clip was set last.
		towerAudioSource.clip = arrivalSfx;
		towerAudioSource.Play();
	}

	//--------------------------------------------------------------------------------
	void eventTriggers_OnSkyboatDeparted()
	//--------------------------------------------------------------------------------
	{
		towerAudioSource.clip = departureSfx;
		towerAudioSource.Play();
	}

	//--------------------------------------------------------------------------------
	public override void InitOnGrid()
	//--------------------------------------------------------------------------------
	{
		base.InitOnGrid();

		// Reads the order before the first Poll, so the animator gets real values right away.
		UpdateActiveOrder();

		Poll();
	}

	//--------------------------------------------------------------------------------
	protected override void DisplayMenu()
	//--------------------------------------------------------------------------------
	{
		// Builds an order-complete command and applies the best offer. Its validity alone then
		// chooses between the reward menu and the normal airship menu.
		Game.Shared.Command.GameOrderComplete gameOrderCompleteCommand = Game.GameServerState.Instance.orderComplete(InstanceItem);
		Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(gameOrderCompleteCommand);
		Game.GameServerState.Instance.applyOffer(gameOrderCompleteCommand, offer);

		Game.Shared.Command.ServerCommand.ValidationCode gameOrderCompleteValidationCode = Game.GameServerState.Instance.commandValidate(gameOrderCompleteCommand);

		if(Game.GameServerState.Instance.isValidCommand(gameOrderCompleteCommand))
		{
			ShowRewardMenu();
		}
		else
		{
			ShowAirshipMenu();

			// A visit also queues the visiting context bar on top of the opened menu.
			if(Game.GameServerState.Instance.isVisiting() == true)
			{
				UIManager.Instance.hud.contextbar_.QueueContext(gameObject, (UIStructure)this, airshipVisitingContext);
			}
		}
	}
	
	//--------------------------------------------------------------------------------
	protected override Game.ContextStatic SelectedContext()
	//--------------------------------------------------------------------------------
	{
		// The visiting check comes first, so a visited pad shows info only even while it is
		// docking.
		if(Game.GameServerState.Instance.isVisiting() == true)
		{
			return infoOnlyContext;
		}
		else if(AirshipDocking() == true)
		{
			return airshipWaitingContext;
		}
		
		return airshipActiveContext;
	}

	//--------------------------------------------------------------------------------
	protected override bool CanShowSelectedContext()
	//--------------------------------------------------------------------------------
	{
		// Only shows when this pad is the selected entity and the bar is not already showing the
		// context that would be chosen, so the same context is not queued twice.
		return this.Grid.SelectedEntity == this && UIManager.Instance.hud.contextbar_.ActiveContext != SelectedContext();
	}

	//--------------------------------------------------------------------------------
	public override void Select()
	//--------------------------------------------------------------------------------
	{
		if(!AllowTouch)
		{
			return;
		}

		// On a visit with no menu open, base selection is bypassed. If the active player's level
		// is below the structure's static level, the unlock tooltip appears at the progress bar
		// root; otherwise the menu opens directly.
		if(Game.GameServerState.Instance.isVisiting() == true && activeMenu == null)
		{
			if(Game.GameServerState.Instance.getActivePlayer().getLevel() < InstanceItem.getStaticData().getLevel())
			{
				DisplayUnlockTooltip(ProgressBarRoot());
				return;
			}
			else
			{
				DisplayMenu();
				return;
			}
		}

		base.Select();
	}

	//--------------------------------------------------------------------------------
	public override bool CanSelect()
	//--------------------------------------------------------------------------------
	{
		return AllowTouch;
	}

	//--------------------------------------------------------------------------------
	protected override void Poll()
	//--------------------------------------------------------------------------------
	{
		// InitialLoad is cleared in two cases: a later poll still finds it set, or the grid
		// reports its sync complete. On the first poll initialLoad is still true, so only grid
		// sync can clear it then.
		if((!initialLoad && airshipPathAnimator.GetBool("InitialLoad")) || (grid != null && grid.SyncToGridComplete))
		{
			airshipPathAnimator.SetBool("InitialLoad", false);
		}

		base.Poll();

		// Tries a craft-queue collect on every poll. It executes only when validation returns OK,
		// then forces pending commands, removes the notification and re-reads the order, because
		// collecting changes the queue.
		Game.Shared.Command.GameCraftQueueCollect queueCraftCommand = Game.GameServerState.Instance.craftQueueCollect(InstanceItem);
		Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(queueCraftCommand);
		Game.GameServerState.Instance.applyOffer(queueCraftCommand, offer);

		Game.Shared.Command.ServerCommand.ValidationCode command_valid = Game.GameServerState.Instance.commandValidate(queueCraftCommand);
		if(command_valid == Game.Shared.Command.ServerCommand.ValidationCode.OK)
		{
			Game.GameServerState.Instance.commandExecute(queueCraftCommand);
			Game.GameServerState.Instance.internalForceCommandsNow();

			DestroyNotification();

			UpdateActiveOrder();
		}
		
		// Fallback so an order that appeared without a collect is still picked up.
		if(activeOrder == null)
		{
			UpdateActiveOrder();
		}

		if(activeOrder != null)
		{
			// Passes the truncated value from the server time's elapsedSeconds against the order
			// timer's end time. When there is no order, -1 is written, so the animator can tell
			// "no order" apart from a countdown.
			airshipPathAnimator.SetInteger("OrderSecondsRemaining", (int)Game.GameServerState.Instance.getTime().elapsedSeconds(activeOrder.timer.endTime()));
		}
		else
		{
			airshipPathAnimator.SetInteger("OrderSecondsRemaining", -1);
		}
		airshipPathAnimator.SetBool("HasActiveOrder", HasActiveOrder());

		if(initialLoad)
		{
			initialLoad = false;
		}
	}

	//--------------------------------------------------------------------------------
	protected override void UpdateSpeedupButton(bool hasQueue, Game.CraftingProgress progress)
	//--------------------------------------------------------------------------------
	{    
		// Only the selected pad drives the context bar buttons.
		if(grid.SelectedEntity != this)
		{
			return;
		}

		// The queued > 0 test comes first, so queuedItems[0] is read only when the queue has an
		// entry. The head item is compared with the docking recipe as a static item.
		if(progress.queued > 0 && Game.GameServerState.Instance.getStaticData().getItemByID(progress.queuedItems[0]) == Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDocking())
		{
			base.UpdateSpeedupButton(hasQueue, progress);
		}
		else
		{
			UIManager.Instance.hud.contextbar_.SetButtonEnabled("ContextButton_SpeedUp", false);
		}
	}

	//--------------------------------------------------------------------------------
	protected void UpdateNewOrderButton()
	//--------------------------------------------------------------------------------
	{
		if(grid.SelectedEntity != this)
		{
			return;
		}

		// The reset-order button is enabled exactly when HasActiveOrder returns true.
		UIManager.Instance.hud.contextbar_.SetButtonEnabled("ContextButton_ResetOrder", this.HasActiveOrder());
	}

	//--------------------------------------------------------------------------------
	protected override void SpeedUpStructure()
	//--------------------------------------------------------------------------------
	{
		Game.CraftingProgress progress;
		bool display_progress = Game.GameServerState.Instance.craftingProgress(InstanceItem, out progress);

		// Speed-up is forwarded to the base class only while the docking recipe heads the queue;
		// otherwise the request does nothing.
		if(progress.queued > 0 && Game.GameServerState.Instance.getStaticData().getItemByID(progress.queuedItems[0]) == Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDocking())
		{
			base.SpeedUpStructure();
		}
	}

	//--------------------------------------------------------------------------------
	public bool HasActiveOrder()
	//--------------------------------------------------------------------------------
	{
		// An order counts as active only when three checks pass: it is cached, its timer is active
		// at the current server time, and the queue head's id equals the departing recipe's
		// database id. This check compares ids, unlike the docking checks, which compare static
		// items.
		if(activeOrder == null)
		{
			return false;
		}

		if(!activeOrder.timer.isActiveAt(Game.GameServerState.Instance.getTime()))
		{
			return false;
		}

		Game.CraftingProgress progress;
		bool display_progress = Game.GameServerState.Instance.craftingProgress(InstanceItem, out progress);

		if(progress.queued == 0 || progress.queuedItems[0] != Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDeparting().getDatabaseID())
		{
			return false;
		}

		return true;
	}

	//--------------------------------------------------------------------------------
	protected override void UpdateCraftingProgress(bool hasQueue, Game.CraftingProgress progress)
	//--------------------------------------------------------------------------------
	{
		// The reset button is refreshed on every progress update. The non-docking branch removes
		// the bar, lets UpdateSpeedupButton disable speed-up and refreshes the context bar.
		UpdateNewOrderButton();

		if(progress.queued > 0 && Game.GameServerState.Instance.getStaticData().getItemByID(progress.queuedItems[0]) == Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDocking())
		{
			base.UpdateCraftingProgress(hasQueue, progress);
		}
		else
		{
			DestroyProgressBar();
			UpdateSpeedupButton(hasQueue, progress);	
			UpdateActiveContext();
		}
	}

	//--------------------------------------------------------------------------------
	bool AirshipDocking()
	//--------------------------------------------------------------------------------
	{
		Game.CraftingProgress progress;
		// The bool returned by craftingProgress is ignored; only the filled progress is used.
		Game.GameServerState.Instance.craftingProgress(InstanceItem, out progress);

		if(progress.queued > 0 && Game.GameServerState.Instance.getStaticData().getItemByID(progress.queuedItems[0]) == Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDocking())
		{
			return true;
		}

		return false;
	}

	//--------------------------------------------------------------------------------
	public void UpdateActiveOrder()
	//--------------------------------------------------------------------------------
	{
		// Overwrites the cache on every call, so a null from the server clears a previous order.
		activeOrder = Game.GameServerState.Instance.getUIOrder(InstanceItem);

		// Defense against wreckage and previous quests
		if(activeOrder != null && !activeOrder.timer.isActiveAt(Game.GameServerState.Instance.getTime()) && !Game.GameServerState.Instance.isVisiting())
		{
			// Only cleared outside a visit; during a visit an order with an inactive timer is
			// kept.
			activeOrder = null;
		}
	}
	
	//--------------------------------------------------------------------------------
	void ShowAirshipMenu()
	//--------------------------------------------------------------------------------
	{
		// Storing the menu in activeMenu is what makes Select skip the direct-open path and lets
		// RequestNewOrder reach the menu. The target is set before Init.
		activeMenu = UIManager.Instance.PushMenu("menu_airship", null);
		SkyboatMenuScript scrp = activeMenu.GetComponent<SkyboatMenuScript>();

		scrp.target = this;
		scrp.Init(this, ActiveOrder);
	}
	
	//--------------------------------------------------------------------------------
	void ShowRewardMenu()
	//--------------------------------------------------------------------------------
	{
		// The reward menu receives ActiveOrder, which may refresh the cache lazily if it is null.
		activeMenu = UIManager.Instance.PushMenu("menu_airship_collectreward", null);
		SkyboatRewardCollectMenu scrp = activeMenu.GetComponent<SkyboatRewardCollectMenu>();

		scrp.target = this;
		scrp.Init(ActiveOrder);
	}

	//--------------------------------------------------------------------------------
	public override void RequestNewOrder()
	//--------------------------------------------------------------------------------
	{
		// Asks for confirmation first. The cancel command is built, offered and validated only
		// inside the callback, after the player confirms.
		GameObject conf = UIManager.Instance.DisplayConfirmation(UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("CONFIRMATION_RESET_SKYBOAT_ORDER"));
		ConfirmationScript conscp = conf.GetComponent<ConfirmationScript>();
		conscp.SetCallback((bool confirmed) => {
			if(confirmed)
			{
				Game.Shared.Command.GameOrderCancel gameOrderCancelCommand = Game.GameServerState.Instance.orderCancel(InstanceItem);
				Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(gameOrderCancelCommand);
				Game.GameServerState.Instance.applyOffer(gameOrderCancelCommand, offer);

				Game.Shared.Command.ServerCommand.ValidationCode command_valid = Game.GameServerState.Instance.commandValidate(gameOrderCancelCommand);
				if(command_valid == Game.Shared.Command.ServerCommand.ValidationCode.OK)
				{
					Game.GameServerState.Instance.commandExecute(gameOrderCancelCommand);
					// The order is re-read with getOrder rather than getUIOrder, so it skips the
					// inactive-timer filter in UpdateActiveOrder. activeMenu is checked when the
					// callback runs, because the menu may have closed since.
					activeOrder = Game.GameServerState.Instance.getOrder(InstanceItem);
					if(activeMenu != null)
					{
						SkyboatMenuScript scrp = activeMenu.GetComponent<SkyboatMenuScript>();
						scrp.DisplayOrder(activeOrder);
					}
				}
			}
		});
	}
	
	//--------------------------------------------------------------------------------
	protected override Transform ProgressBarRoot()
	//--------------------------------------------------------------------------------
	{
		// Anchors the unlock tooltip shown during visits.
		return progressBarRoot;
	}

	//--------------------------------------------------------------------------------
	public override AnimRenderer2D GetAnimRenderer()
	//--------------------------------------------------------------------------------
	{
		return landingPadAnimRenderer;
	}
}
