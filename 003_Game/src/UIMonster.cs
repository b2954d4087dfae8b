/*
 * Drives a monster on the island grid: it scales the monster by level, loads per-island animation
 * and MIDI data asynchronously, tracks the monster's current order and the items that order asks
 * for, and decides what a tap does. Init scales the monster and starts the island-data coroutine.
 * InitOnGrid then reads the active order, fills monsterWants and subscribes to HUD item changes,
 * which OnDestroy unsubscribes. Tick re-checks order state, raises MonsterOrderUpdated when an
 * order timer turns active, re-validates a coin-collect command off the core island and rebuilds
 * the notification icon when the favourite flag changes. Placeholder callbacks hide and mute the
 * display, deferring to MonsterDataIslandLoaded when DisplayGO has no MidiTrackInstance yet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityCommon.Anim2D;
using DLC;
using Game;
using UnityCommon.Midi;
using Shared = Game.Shared;
using Command = Game.Shared.Command;

public class UIMonster : UIGameEntity
{
	private int level;
	private int beds;
	private bool muted;

	[ShowInInspector]
	public GameObject levelBarPrefab;
	[ShowInInspector]
	public GameObject monsterBonusIconPrefab;
	[ShowInInspector]
	public GameObject orderReadyIconPrefab;
	[ShowInInspector]
	public GameObject coinCollectIconPrefab;

	[ShowInInspector]
	[Range(0.5f, 1.0f)]
	public float minGrowthScale;
	[ShowInInspector]
	[Range(1.0f, 1.5f)]
	public float maxGrowthScale;
	[ShowInInspector]
	public int maxGrowthLevel;

	public string Name { get { return staticData.getName(); } }
	public int Level { get { return level; } }
	public int Beds { get { return beds; } }
	public bool Muted { get { return muted; } }

	public Shared.Offer OrderCompleteOffer { get; set; }

	/// <summary>
	/// Holds every loaded island-data reference so that OnDestroy, or the destroyed-during-load
	/// branch, can unload them.
	/// </summary>
	private MonsterDataIslandRefList MonsterIslandRefList = new MonsterDataIslandRefList();
	/// <summary>
	/// Issues the asynchronous MonsterDataIsland load started in GetDataIsland.
	/// </summary>
	private DLC.GlobalLookupManager.ObjLoadRequestManager<MonsterDataIsland> requestManager = new DLC.GlobalLookupManager.ObjLoadRequestManager<MonsterDataIsland>();
	/// <summary>
	/// Set once Tick has seen an active order after the grid object and control points exist.
	/// RequestNewOrder clears it so the check runs again for the replacement order.
	/// </summary>
	private bool initialOrderStatusCheck = false;

	public override Shared.EntityType Type { get { return Shared.EntityType.MONSTER; } }

	public delegate void MonsterDataIslandLoadedDelegate();
	public event MonsterDataIslandLoadedDelegate MonsterDataIslandLoaded;

	public delegate void MonsterCoinStatusUpdatedDelegate(Shared.Command.ServerCommand.ValidationCode commandValidation);
	public event MonsterCoinStatusUpdatedDelegate MonsterCoinStatusUpdated;

	public delegate void MonsterOrderUpdatedDelegate();
	public event MonsterOrderUpdatedDelegate MonsterOrderUpdated;

	private Quest activeOrder;
	/// <summary>
	/// Maps each item asked for by the active order's MONSTER_FEED_ORDER goals to the quantity
	/// wanted. It is rebuilt by UpdateMonsterWants and read by the HUD item handler and
	/// DoesMonsterWant.
	/// </summary>
	private Dictionary<EntityStatic, long> monsterWants;
	/// <summary>
	/// Last favourite flag seen. Tick compares it with the server value and calls SetFavourite when
	/// they differ.
	/// </summary>
	private bool isFavorite = false;

	[ShowInInspector]
	public GameObject DisplayGO;
	public MonsterDataContainer MonsterData;
	/// <summary>
	/// Stays null until the load callback stores the asset; refreshSleepAnimState and
	/// GetDefaultAnim treat null as not loaded.
	/// </summary>
	public MonsterDataIsland MonsterIsland = null;

	private GameObject levelBar;

	[ShowInInspector]
	public AudioClip SoundMonsterLevelUp;

	[ShowInInspector]
	public AudioClip SoundMonsterOrderComplete;

	[ShowInInspector]
	public AudioClip SoundMonsterBonusOrderComplete;

	[ShowInInspector]
	public ContextStatic satelliteContext;

	/// <summary>
	/// Rebuilt in Tick off the core island and reused by Select to collect coins once it validates.
	/// </summary>
	private Shared.Command.GameEntityCollect entityCollectCommand;
	/// <summary>
	/// Time of the previous Tick. While it is still invalid, before the first tick completes, Tick
	/// raises MonsterOrderUpdated unconditionally.
	/// </summary>
	private Shared.ServerTime lastTick;

	public override void Init(EntityStatic entityStatic)
	{
		base.Init(entityStatic);
		
		// The container is fetched first because GetDataIsland iterates its IslandData.
		MonsterData = GameServerState.Instance.getStaticData().monsterContainer(entityStatic.getDatabaseID());

		Debug.LogFormat("UIMonster Init: {0}", entityStatic.name);

		UpdateMonsterGrowth();
		StartCoroutine(GetDataIsland(staticData));
	}

	private IEnumerator GetDataIsland(EntityStatic entityStatic)
	{
		// Yields one frame so the current island is read after Init has returned.
		yield return null;
		var currentIsland = GameStateManager.Instance.GetCurrentIsland();
		var startTime = System.DateTime.Now;

		MonsterDataContainer.IslandEntry currentBundle = null;
		// Walks the entries until one whose island container is the current island, requests only
		// that entry's asset, then breaks. If no entry matches, nothing loads and MonsterIsland
		// stays null.
		foreach (MonsterDataContainer.IslandEntry entry in MonsterData.IslandData)
		{
			IslandDataContainer islandDataContainer = GameServerState.Instance.getStaticData().islandContainer(entry.island.Id);
			currentBundle = entry;
			if(islandDataContainer == currentIsland)
			{
				// Paired with Grid.EndAsyncLoad in the load callback below.
				Grid.StartAsyncLoad(this);
				requestManager.startRequest(null, (DLC.ObjectRef<MonsterDataIsland>)currentBundle.data.IslandMonsterData, delegate (DLC.ObjectRef<MonsterDataIsland> objRef, MonsterDataIsland mdi)
				{
					// This may be destroyed (if the monster was unlocked and swapped for an entity, for instance)
					if (this == null)
					{
						// The reference is still recorded and unloaded at once, so the asset
						// loaded for a destroyed monster is released.
						MonsterIslandRefList.Add(objRef);
						MonsterIslandRefList.Unload();
						return;
					}

					Grid.EndAsyncLoad(this);

					MonsterIsland = mdi;
					MonsterIslandRefList.Add(objRef);

					DisplayGO.GetComponent<UnityCommon.Midi.SyncMidiAnim>().DefaultAnimData = mdi.DefaultAnimation;
					UnityCommon.Midi.MidiTrackInstance midiTrackInstance = DisplayGO.GetComponent<UnityCommon.Midi.MidiTrackInstance>();
					midiTrackInstance.NoteConfig = mdi.NoteConfig;
					midiTrackInstance.AnimConfig = mdi.AnimConfig;
					// Mute state and volume are set before Init; volume is scaled from 0–100 to
					// 0–1, so 75 becomes 0.75.
					midiTrackInstance.IsMuted = isMuted();
					midiTrackInstance.Volume = getVolume() / 100f;
					midiTrackInstance.Init();
					RefreshMidiState();

					// Runs only now that MonsterIsland is set, switching to the sleep animation if
					// the monster is muted.
					refreshSleepAnimState(isMuted());

					// Listeners such as placeholder_DisableAudioOnLoad run after the MIDI
					// components are configured, so they can mute a ready track.
					if (MonsterDataIslandLoaded != null)
					{
						MonsterDataIslandLoaded();
					}

					// The Y position is recomputed with GetLocalPosY once the island data exists;
					// X and Z are kept.
					transform.localPosition = new Vector3(transform.localPosition.x, GetLocalPosY(), transform.localPosition.z);
				});
				break;
			}
		}
	}

	public override void InitOnGrid()
	{
		base.InitOnGrid();

		// Created here, so DoesMonsterWant and the HUD handler depend on InitOnGrid having run.
		monsterWants = new Dictionary<EntityStatic, long>();

		activeOrder = GameServerState.Instance.getUIOrder(InstanceItem);
		UpdateMonsterWants(activeOrder);

		// Removed again in OnDestroy.
		UIManager.Instance.hud.ItemQuantityModified += HUD_ItemQuantityModified;

		UpdateMonsterGrowth();

		//patch monsters needing names
		Game.Monster monsterItem = InstanceItem as Game.Monster;
		// A monster with an empty name on the player's own island, not while visiting, gets a
		// rename command with a null name. It follows the usual pipeline: build the command, find
		// and apply the best offer, validate, execute.
		if (monsterItem.getName() == string.Empty && !GameServerState.Instance.isVisiting())
		{
			Command.GameEntityRename command = GameServerState.Instance.renameEntity(monsterItem.getInstanceId(), null);
			Shared.Offer offer = GameServerState.Instance.findBestOffer(command, false);
			GameServerState.Instance.applyOffer(command, offer);
			if (GameServerState.Instance.isValidCommand(command, true))
			{
				GameServerState.Instance.commandExecute(command);
			}
		}

		// Seeds the flag so Tick reacts only to later favourite changes.
		isFavorite = ((Monster)InstanceItem).getFavorite();
	}

	public override void Tick()
	{
		Shared.ServerTime now = GameServerState.Instance.getTime();

		IslandDataContainer islandData = GameStateManager.Instance.GetCurrentIsland();
		//Guard against ticking while no island is loaded
		if (islandData == null)
		{
			return;
		}
		IslandStatic islandStatic = islandData.IslandInfo;
		// One-time check: once the grid object and control points exist and the order timer is
		// active, completion status is evaluated and the flag stops further checks.
		if (GridObj != null && gotControlPoints && !initialOrderStatusCheck)
		{
			Quest order = GameServerState.Instance.getUIOrder(InstanceItem);
			if (order != null && order.timer.isActiveAt(GameServerState.Instance.getTime()))
			{
				UpdateOrderCompletionStatus();
				initialOrderStatusCheck = true;
			}
		}

		// On the core island with a menu open but no cached order, the order is fetched and pushed
		// to the menu, so an open menu fills as soon as an order exists.
		if (activeOrder == null && activeMenu != null && islandStatic.getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId())
		{
			MonsterOrderMenuScript monsterOrderMenuScript = activeMenu.GetComponent(typeof(MonsterOrderMenuScript)) as MonsterOrderMenuScript;
			if (monsterOrderMenuScript != null)
			{
				activeOrder = GameServerState.Instance.getUIOrder(InstanceItem);

				UpdateMonsterWants(activeOrder);

				monsterOrderMenuScript.DisplayOrder(activeOrder);
			}
		}

		// Fires on the first tick, and on the tick where the order timer goes from inactive at
		// lastTick to active now. For example, with a timer active from 100, lastTick 99 and now
		// 101, it fires once.
		if (!lastTick.isValid() || (activeOrder != null && !activeOrder.timer.isActiveAt(lastTick) && activeOrder.timer.isActiveAt(now)))
		{
			if (MonsterOrderUpdated != null)
			{
				MonsterOrderUpdated();
			}
		}
		// Off the core island, the collect command is rebuilt and validated on each tick, but only
		// while someone listens. The result goes to listeners, and Select reuses the cached
		// command.
		if (islandStatic != Shared.GameServerStateBase.coreIsland())
		{
			if (MonsterCoinStatusUpdated != null)
			{
				entityCollectCommand = GameServerState.Instance.entityCollect(InstanceItem);
				GameServerState.Instance.applyOffer(entityCollectCommand, GameServerState.Instance.findBestOffer(entityCollectCommand, false));
				Shared.Command.ServerCommand.ValidationCode commandValidation = GameServerState.Instance.commandValidate(entityCollectCommand);
				MonsterCoinStatusUpdated(commandValidation);
			}
		}
		if (AnimationsLoaded)
		{
			if (isFavorite != ((Monster)InstanceItem).getFavorite())
			{
				SetFavourite();
			}
		}

		// Stored after all checks so the next tick compares against this one.
		lastTick = now;

		base.Tick();
	}

	public override void Select()
	{
		if (!AllowTouch)
		{
			return;
		}

		// A tap has three outcomes. On the core island with no menu open, it opens the order menu.
		// Otherwise, if the grid picks this instance for coin collection and the cached command
		// still validates, it collects. In any other case, it deselects and focuses the camera.
		if (GameStateManager.Instance.GetCurrentIsland().getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId() && activeMenu == null)
		{
			base.Select();
			
			//load menu
			activeMenu = UIManager.Instance.PushMenu("menu_monster_order", null);
			MonsterOrderMenuScript monsterOrderMenuScript = activeMenu.GetComponent(typeof(MonsterOrderMenuScript)) as MonsterOrderMenuScript;
			monsterOrderMenuScript.Init(this, activeOrder);
			activeMenu.GetComponent<UIFollowEntity>().Init(this, new Vector2(notificationOffset.x, notificationOffset.y));
			activeMenu.transform.parent = UIManager.Instance.hud.UIWorldElementRoot.transform;
		}
		else if (grid.GetEntityForCoinCollection(EntityStatic) == InstanceItem && entityCollectCommand != null && entityCollectCommand.validated && GameServerState.Instance.commandValidate(entityCollectCommand) == Shared.Command.ServerCommand.ValidationCode.VALID)
		{
			// Rewards are read before execution, shown as gained items, and the list is then
			// handed back with ReturnInventoryEntityList.
			IList<InventoryEntity> purses = GameServerState.Instance.commandReward(entityCollectCommand);
			GameServerState.Instance.commandExecute(entityCollectCommand);
			for (int i = 0; i < purses.Count; i++)
			{
				UIManager.Instance.hud.ItemGained(this.gameObject, purses[i], true, null, null);
			}

			GameServerState.ReturnInventoryEntityList(purses, true);
			// Clears the selection so a collect tap leaves nothing selected.
			grid.SelectedEntity = null;
		}
		else
		{
			//hide any active menu
			base.Select();

			//focus camera on this monster
			UIFocusEntity entityFocuser = GetComponent(typeof(UIFocusEntity)) as UIFocusEntity;
			if (entityFocuser != null)
			{
				entityFocuser.Focus(this);
			}
		}
	}

	private void UpdateMonsterWants(Quest order)
	{
		// A null order leaves the map empty.
		monsterWants.Clear();

		if (order != null)
		{
			for (int i = 0; i < order.getStaticQuest().goals.Count; i++)
			{
				Shared.QuestGoalBase goal = order.getStaticQuest().goals.get(i);
				if (goal.eventName.Equals(Shared.QuestEventName.MONSTER_FEED_ORDER))
				{
					// goal.value is used as an item ID and goal.quantity as the amount;
					// Dictionary.Add throws if two goals name the same item.
					monsterWants.Add(GameServerState.Instance.getStaticData().getItemByID((int)goal.value), goal.quantity);
				}
			}
		}
	}

	private void HUD_ItemQuantityModified(HUDScript.ItemQuantityModifiedArgs args)
	{
		// Calls UpdateOrderCompletionStatus once per changed entity the order wants, so two wanted
		// items in one change call it twice.
		for (int i = 0; i < args.inventoryEntities.Length; ++i)
		{
			if (monsterWants.ContainsKey(args.inventoryEntities[i].getStaticData()))
			{
				UpdateOrderCompletionStatus();
			}
		}
	}

	private void UpdateOrderCompletionStatus()
	{
	}

	/// <summary>
	/// Called from the order menu on completion. It clears the cached order so Tick can fetch the
	/// next one, refreshes the level bar, plays particles for favourites and rescales. levelBar
	/// must already exist, created by SetLevelBarVisible.
	/// </summary>
	public void MonsterOrderMenuScript_OrderCompleted(bool wasFavorite)
	{
		activeOrder = null;

		MonsterLevelBar bar = levelBar.GetComponent(typeof(MonsterLevelBar)) as MonsterLevelBar;
		bar.UpdateProgress();

		if (wasFavorite)
		{
			UIManager.Instance.hud.TriggerFavoriteParticles(notificationIcon.gameObject);
		}

		UpdateMonsterGrowth();
	}

	public override Vector3 CameraCenterOffset
	{
		// Maps the 2D offset onto the global right and up directions.
		get { return Anim2DConstants.GlobalDirRight * cameraCenterOffset.x + Anim2DConstants.GlobalDirUp * cameraCenterOffset.y; }
	}

	public override AnimRenderer2D GetAnimRenderer()
	{
		// Lazily caches the renderer found on DisplayGO.
		if (animRenderer == null)
		{
			animRenderer = DisplayGO.GetComponent<AnimRenderer2D>();
		}
		return animRenderer;
	}

	public void SetLevelBarVisible(bool visible)
	{

		// Created inactive on first call under the HUD world root. Showing it activates the bar
		// and sends fadeIn; hiding only sends fadeOut.
		if (levelBar == null)
		{
			levelBar = NGUITools.AddChild(UIManager.Instance.hud.UIWorldElementRoot, levelBarPrefab);
			levelBar.GetComponent<MonsterLevelBar>().Init(this);
			levelBar.SetActive(false);
		}
		bool isActive = levelBar.activeSelf;

		if (!visible)
		{
			{
				levelBar.SendMessage("fadeOut");
			}
		}
		else if (visible)
		{
			{
				levelBar.SetActive(true);
				levelBar.SendMessage("fadeIn");
			}
		}
	}

	public override void RequestNewOrder()
	{
		// Cancels the current order through the command pipeline. On success, it fetches the
		// replacement order, refreshes wants, the open menu and the context bar, and re-arms the
		// initial order check.
		Command.GameOrderCancel command = GameServerState.Instance.orderCancel(InstanceItem);
		Shared.Offer offer = GameServerState.Instance.findBestOffer(command, false);
		GameServerState.Instance.applyOffer(command, offer);
		if (GameServerState.Instance.isValidCommand(command, true))
		{
			GameServerState.Instance.commandExecute(command);

			activeOrder = GameServerState.Instance.getUIOrder(InstanceItem);

			UpdateMonsterWants(activeOrder);

			//update menu
			if (activeMenu != null && activeMenu.GetComponent(typeof(MonsterOrderMenuScript)) as MonsterOrderMenuScript != null)
			{
				(activeMenu.GetComponent(typeof(MonsterOrderMenuScript)) as MonsterOrderMenuScript).DisplayOrder(activeOrder);
			}

			UIManager.Instance.hud.contextbar_.QueueContext(gameObject, this, SelectedContext());

			initialOrderStatusCheck = false;

			if (MonsterOrderUpdated != null)
			{
				MonsterOrderUpdated();
			}
		}
	}

	public override void CleanUp()
	{
		base.CleanUp();

		// Both objects are destroyed only if they exist.
		if (levelBar)
		{
			NGUITools.Destroy(levelBar.gameObject);
		}

		if (notificationIcon)
		{
			Destroy(notificationIcon.gameObject);
		}
	}

	public override void ConfirmSpeedUp()
	{
		Command.GameStructureSpeedup command = GameServerState.Instance.structureSpeedup(InstanceItem, 0);
		speedUpOffer = GameServerState.Instance.findBestOffer(command, false);
		GameServerState.Instance.applyOffer(command, speedUpOffer);
		List<InventoryEntity> costs = GameServerState.Instance.commandCost(command);

		// Fills the dialog placeholders. The ad timer is divided by 60, so 300 becomes "5". The
		// text uses costs[0], so the command needs at least one cost, and activeOrder must be
		// non-null for the start time.
		string dialogText = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_SPEED_UP_STRUCTURE");
		System.Text.RegularExpressions.Regex timeRegex = new System.Text.RegularExpressions.Regex("{AD_SPEEDUP_TIME}");
		dialogText = timeRegex.Replace(dialogText, (GameServerState.Instance.getStaticData().getPlayerStaticState().adCoinTimer / 60).ToString());
		System.Text.RegularExpressions.Regex costRegex = new System.Text.RegularExpressions.Regex("{CURRENCY_AMOUNT}");
		dialogText = costRegex.Replace(dialogText, costs[0].getCount().ToString());
		System.Text.RegularExpressions.Regex typeRegex = new System.Text.RegularExpressions.Regex("{CURRENCY_TYPE}");
		dialogText = typeRegex.Replace(dialogText, SOLVEDEXLocalization.Instance.getString(costs[0].getStaticData().getName()));

		GameObject popup = UIManager.Instance.PushMenu("menu_popup_speedup", UIManager.Instance.frontPopupRoot);
		SpeedupConfirmationScript speedupConfirmation = popup.GetComponent<SpeedupConfirmationScript>();
		speedupConfirmation.Init(InstanceItem, dialogText, activeOrder.timer.startTime(), speedUpAdPlacement);
		speedupConfirmation.SpeedupConfirmationSubmitted += OnSpeedUpConfirmation;
		AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
	}
	protected override ContextStatic SelectedContext()
	{
		// On the core island, it uses the selected context while an order timer is active and the
		// active context otherwise. Other islands always use satelliteContext.
		if (GameStateManager.Instance.GetCurrentIsland().getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId())
		{
			return (activeOrder != null && activeOrder.timer.isActiveAt(GameServerState.Instance.getTime())) ? selectedContext : activeContext;
		}
		else
		{
			return satelliteContext;
		}
	}

	public override void setMute(bool mute)
	{
		base.setMute(mute);
		refreshSleepAnimState(mute);
	}

	public void refreshSleepAnimState(bool mute)
	{
		// Does nothing until island data has loaded. Muting switches to the sleep animation, with
		// its own controller, when one exists; unmuting restores the default. The SyncMidiAnim
		// default is kept in step either way.
		if (MonsterIsland != null)
		{
			if (mute)
			{
				if (MonsterIsland.SleepAnimation != null)
				{
					AnimController2D sleepAnimController = AnimController2D.Create();
					sleepAnimController.Init(MonsterIsland.SleepAnimation);
					GetAnimRenderer().SetAnimData(MonsterIsland.SleepAnimation, -999999f, sleepAnimController, null);
					DisplayGO.GetComponent<SyncMidiAnim>().DefaultAnimData = MonsterIsland.SleepAnimation;
				}
			}
			else
			{
				GetAnimRenderer().SetAnimData(MonsterIsland.DefaultAnimation, -999999f, null, null);
				DisplayGO.GetComponent<SyncMidiAnim>().DefaultAnimData = MonsterIsland.DefaultAnimation;
			}
		}
	}

	public override void OnEntityPlaced(bool cancelled)
	{
		base.OnEntityPlaced(cancelled);

		// Re-evaluates order completion after placement, cancelled or not.
		UpdateOrderCompletionStatus();
	}

	private void UpdateMonsterGrowth()
	{
		// Off the core island the scale is reset to 1.
		if (GameStateManager.Instance.GetCurrentIsland().getDatabaseID() != GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId())
		{
			transform.localScale = Vector3.one;
			return;
		}

		int monsterLevel = InstanceItem != null ? InstanceItem.getLevel() : 1;
		// Linear in level / maxGrowthLevel, then clamped. With min 0.6, max 1.2 and maxGrowthLevel
		// 10, level 5 gives 0.9 and level 15 gives 1.5, clamped to 1.2. The level falls back to 1
		// without an instance item.
		float newScale = minGrowthScale + (maxGrowthScale - minGrowthScale) * ((float)monsterLevel / (float)maxGrowthLevel);
		newScale = Mathf.Clamp(newScale, minGrowthScale, maxGrowthScale);
		transform.localScale = new Vector3(newScale, newScale, newScale);
	}

	protected override IEnumerator IntroScale(Transform transform)
	{
		// Applies the level scale before the base intro animation.
		UpdateMonsterGrowth();
		return base.IntroScale(transform);
	}

	public override AnimData2D GetDefaultAnim()
	{
		if (MonsterIsland == null)
		{
			GetDataIsland(EntityStatic);
		}
		// Returns null until the island data has loaded.
		return MonsterIsland != null ? MonsterIsland.DefaultAnimation : null;
	}

	public override void OnReplacedWithPlaceholder(UIPlaceholder activePlaceholder)
	{
		base.OnReplacedWithPlaceholder(activePlaceholder);

		// While a placeholder stands in, the notification is removed and the display is hidden and
		// muted.
		DestroyNotification();

		MidiTrackInstance midiTrackInstance = DisplayGO.GetComponent<MidiTrackInstance>();

		if (midiTrackInstance != null)
		{
			// Mutes only if the instance is not already muted.
			if (!InstanceItem.getMuted())
			{
				setMute(true);
			}

			SetVisible(false);
		}
		else
		{
			// With no MIDI track yet, muting is deferred until the island data loads.
			MonsterDataIslandLoaded += placeholder_DisableAudioOnLoad;
		}
	}

	public override void OnPlaceholderDestroyed()
	{
		base.OnPlaceholderDestroyed();

		// Restores the display and audio hidden while the placeholder stood in.
		SetVisible(true);

		if (MonsterData == null)
		{
			GetDataIsland(EntityStatic);
		}


		MidiTrackInstance midiTrackInstance = DisplayGO.GetComponent<MidiTrackInstance>();
		if (midiTrackInstance != null)
		{
			setMute(false);
		}

		UpdateOrderCompletionStatus();
	}

	private void placeholder_DisableAudioOnLoad()
	{
		SetVisible(false);
		MidiTrackInstance midiTrackInstance = DisplayGO.GetComponent<MidiTrackInstance>();
		if (midiTrackInstance != null)
		{
			setMute(true);
		}
		// One-shot handler: it unsubscribes itself after the first load.
		MonsterDataIslandLoaded -= placeholder_DisableAudioOnLoad;
	}

	private void SetVisible(bool visible)
	{
		// Toggles the mesh renderer and each direct child that has a ParticleSystem; other
		// children are left alone.
		DisplayGO.GetComponent<MeshRenderer>().enabled = visible;

		for (int i = 0; i < DisplayGO.transform.childCount; i++)
		{
			GameObject child = DisplayGO.transform.GetChild(i).gameObject;
			if (child.GetComponent<ParticleSystem>() != null)
			{
				child.SetActive(visible);
			}
		}
	}

	public override GameObject CreateNotificationObject()
	{
		// Reuses an icon the HUD already tracks for this entity.
		NotificationIcon existingIcon = UIManager.Instance.hud.GetNotificationIconForEntity(this);
		if (existingIcon != null)
		{
			return existingIcon.gameObject;
		}

		GameObject prefabObj = null;
		GameObject ret = null;
		// On the core island, favourites get the bonus icon and others the order-ready icon; other
		// islands get the coin icon.
		if (GameStateManager.Instance.GetCurrentIsland().getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId())
		{
			if (((Monster)InstanceItem).getFavorite())
				prefabObj = monsterBonusIconPrefab;
			else
				prefabObj = orderReadyIconPrefab;
		}
		else
		{
			prefabObj = coinCollectIconPrefab;
		}
		if (prefabObj != null)
		{
			ret = Instantiate(prefabObj) as GameObject;
			ret.GetComponent<NotificationIcon>().Init(this);
			notificationIcon = ret;
			ReparentNotifiation(ret);
			RegisterNotification(ret.GetComponent<NotificationIcon>());
		}

		// Ticks at once so order and coin state match the new icon. It returns null if no prefab
		// was set.
		Tick();
		return ret;
	}

	public override Transform WorldHUDRoot()
	{
		return DisplayGO.transform;
	}

	public bool DoesMonsterWant(EntityStatic entity)
	{
		return monsterWants.ContainsKey(entity);
	}

	/// <summary>
	/// Set on application quit so OnDestroy skips the HUD during shutdown.
	/// </summary>
	private bool quitting = false;

	private void OnApplicationQuit()
	{
		quitting = true;
	}

	protected override void OnDestroy()
	{
		// Releases every island-data reference loaded by this monster.
		MonsterIslandRefList.Unload();
		if (!quitting && UIManager.Instance != null)
		{
			UIManager.Instance.hud.ItemQuantityModified -= HUD_ItemQuantityModified;
		}
		base.OnDestroy();
	}

	public void SetFavourite()
	{
		// Core island only. It syncs the flag, deregisters and destroys the old icon, then creates
		// and registers a new one. notificationIcon must be set by CreateNotificationObject for
		// the final line.
		if (GameStateManager.Instance.GetCurrentIsland().getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId())
		{
			isFavorite = ((Monster)InstanceItem).getFavorite();

			NotificationIcon myIcon = UIManager.Instance.hud.GetNotificationIconForEntity(this);
			if (myIcon != null)
			{
				UIManager.Instance.hud.DeregisterNotificationIcon(this);
				GameObject.Destroy(myIcon.gameObject);
			}
			CreateNotificationObject();
			UIManager.Instance.hud.RegisterNotificationIcon(this, notificationIcon.GetComponent<NotificationIcon>());
		}
	}

	protected override void SpeedUpStructure()
	{
		base.SpeedUpStructure();
		// A speed-up may change the monster's state, so the notification is refreshed.
		CreateNotificationObject();

		// Listeners are told the order changed after the speed-up.
		if (MonsterOrderUpdated != null)
		{
			MonsterOrderUpdated();
		}
	}
}
