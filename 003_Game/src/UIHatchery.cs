/*
 * Runs a hatchery building on the island grid. It mirrors the server's crafting queue into the
 * result slots and loads the queued monster's display animation for the current island. It also
 * turns a finished egg into a monster that the player places on the grid. On each Tick it checks
 * crafting progress: it starts an animation load when something is queued and releases the loaded
 * data once the queue is empty. Selecting a collectable monster egg opens the hatch menu, whose
 * target is this hatchery. HatchCompletedMonster spawns the monster in move mode and subscribes
 * Grid_ObjectPlacementSubmission, which runs the collect command at the chosen cell and then
 * unsubscribes itself. HatcherCollectOffer and CraftQueueSellOffer carry an offer from one step to
 * the next.
 */
using System;

using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using Sirenix.OdinInspector;

using DLC;
using static DLC.GlobalLookupManager;
using UnityCommon.Anim2D;

using Game;
using Game.Shared;
using Game.Shared.Command;

public class UIHatchery : UIStructure
{
	/// <summary>
	/// Handlers receive the default animation of the queued monster, taken from its data for the
	/// current island.
	/// </summary>
	public delegate void HatchingMonsterAnimLoadedDelegate(AnimData2D animData);

	[ShowInInspector]
	public GameObject notificationPrefab;

	private List<Entity> eggs;

	public event HatchingMonsterAnimLoadedDelegate HatchingMonsterAnimLoaded;

	[ShowInInspector]
	public AudioClip SoundTapEgg;

	/// <summary>
	/// Holds references to the loaded island monster data; Unload releases them, and it is called
	/// wherever hatchingMonsterAnim is dropped and on destroy.
	/// </summary>
	MonsterDataIslandRefList MonsterIslandRefList = new MonsterDataIslandRefList();
	/// <summary>
	/// Null means no display animation is held, which is the condition Tick uses to start a new
	/// load.
	/// </summary>
	private AnimData2D hatchingMonsterAnim = null;
	protected AlphaSpriteLoader alphaSpriteLoader = new AlphaSpriteLoader();
	/// <summary>
	/// Its IsLoading flag keeps Tick from starting a second load while one is pending.
	/// </summary>
	ObjLoadRequestManager<MonsterDataIsland> requestManager = new ObjLoadRequestManager<MonsterDataIsland>();

	/// <summary>
	/// Set in Select and reused by the placement handler when non-null, so the offer picked at
	/// selection time applies to the later collect at the chosen cell.
	/// </summary>
	public Offer HatcherCollectOffer;
	/// <summary>
	/// Reset to null after every sell attempt, so an offer assigned from outside applies to one
	/// sell only.
	/// </summary>
	public Offer CraftQueueSellOffer;

	public override UIStructure.StructureType StructType
	{
		get
		{
			return UIStructure.StructureType.Hatchery;
		}
	}

	[ShowInInspector]
	public RuntimeAnimatorController eggWiggleAnim;

	public bool LoadingAnimData
	{
		get
		{
			
			return requestManager.IsLoading;
		}
	}
	public AnimData2D MonsterDisplayAnim
	{
		get
		{
			return this.hatchingMonsterAnim;
		}
	}

	/// <summary>
	/// True when at least one recipe is queued, whether or not it has finished.
	/// </summary>
	public bool HasEgg ()
	{
		CraftingProgress progress;
		bool progressExists = GameServerState.Instance.craftingProgress (this.InstanceItem, out progress);

		return progress.queued > 0;
	}

	protected override void Awake()
	{
		base.Awake();

		eggs = new List<Entity>();
	}

	protected override void InitEntitySpriteAnchors()
	{

		base.InitEntitySpriteAnchors();

	}
	/// <summary>
	/// Slot i shows the first reward of queued item i, and slots beyond the queue are cleared; with
	/// 3 slots and 2 queued items, slots 0 and 1 get eggs and slot 2 is emptied.
	/// </summary>
	protected override void UpdateResultSlotContent()
	{
		CraftingProgress progress;
		bool progressExists = GameServerState.Instance.craftingProgress(InstanceItem, out progress);

		for (int i = 0; i < this.resultSlots.Count; i++)
		{
			this.resultSlots[i].displayEffects = false;

			if (progressExists && i < progress.queued)
			{
				RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(progress.queuedItems[i]);
				EntityStatic rewardEntity = null;
				if (recipe.getRewards().Count > 0)
				{
					rewardEntity = recipe.getRewards()[0].getStaticData();
					// Resetting only when the entity changes keeps repeated refreshes from
					// restarting the pulse; pulses are staggered by 0.25 s per slot, so slot 2
					// starts 0.5 s after slot 0.
					if (resultSlots[i].Entity != rewardEntity)
					{
						resultSlots[i].ResetTween();
						resultSlots[i].SetEntity(rewardEntity);
						resultSlots[i].Pulse(0.25f * i);
						// Straightening the slot and disabling its animator stops the egg wiggle
						// that Tick enables; Tick re-evaluates the animator on its next pass.
						this.resultSlots[i].gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
						if (this.resultSlots[i].getAnimator () != null) {
							this.resultSlots [i].getAnimator ().enabled = false;
						}
					}
				}
			}
			else
			{
				this.resultSlots[i].Clear();
				this.resultSlots[i].gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
				if (this.resultSlots[i].getAnimator () != null) {
					this.resultSlots [i].getAnimator ().enabled = false;
				}
			}
		}

		// When every queued item is complete, the building returns to idle and reports the last
		// completed item; with queued 2 and complete 2 that is queuedItems[1]. An empty queue (0
		// == 0) also goes idle but raises no event.
		if (progressExists && progress.queued == progress.complete && this.idleAnim != null)
		{
			SetAnimation(this.idleAnim.GetAnimation(InstanceItem.getLevel()));
			if (progress.complete > 0)
			{
				TriggerOnCraftingComplete(this, GameServerState.Instance.getStaticData().getItemByID(progress.queuedItems[progress.complete - 1]));
			}
		}
		// Sorting and slot layout are deferred while the building's animation is still loading.
		if(!AnimationLoading)
		{
			UpdateAnimSortOrder();
			UpdateResultSlotPosition();
			UpdateResultSlotTweens(false);
		}
	}

	/// <summary>
	/// Collect is validated here with no placement cell. INSUFFICIENT_BEDS and INVALID_LOCATION
	/// still open the menu alongside NONE; the cell is chosen later in
	/// Grid_ObjectPlacementSubmission. Any other code falls through to the base selection.
	/// </summary>
	public override void Select()
	{
		if (!AllowTouch)
			return;
		GameHatcherCollect command = GameServerState.Instance.hatcherCollect(InstanceItem, 0);
		HatcherCollectOffer = GameServerState.Instance.findBestOffer(command, false);
		GameServerState.Instance.applyOffer(command, HatcherCollectOffer);

		ServerCommand.ValidationCode validation = GameServerState.Instance.commandValidate(command);
		if (validation == ServerCommand.ValidationCode.NONE || validation == ServerCommand.ValidationCode.INSUFFICIENT_BEDS || validation == ServerCommand.ValidationCode.INVALID_LOCATION)
		{
			CraftingProgress progress;
			bool progressExists = GameServerState.Instance.craftingProgress(InstanceItem, out progress);

			// The head of the queue decides what hatches; a reward that is not a MONSTER opens
			// nothing and does not fall back to the base selection.
			RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(progress.queuedItems[0]);
			EntityStatic ret = GameServerState.Instance.getStaticData().getItemByID(recipe.getRewards()[0].getDatabaseID());
			if(ret.getType() == EntityType.MONSTER)
			{
				AudioManager.PlaySound(this.SoundTapEgg, AudioManager.SoundContext.ANY);
				UIManager.Instance.PushMenu("menu_hatch_monster", UIManager.Instance.frontPopupRoot);
				HatchMonsterMenuScript menuScript = UIManager.Instance.TopMenu().GetComponent<HatchMonsterMenuScript>();
				menuScript.target = this;
				activeMenu = menuScript.gameObject;
        
				if (menuScript != null)
				{
					// craftQueueCollectOffer is the inherited collect offer, handed to the menu
					// with the reward entity.
					menuScript.StoredCommandQueueCollectOffer = craftQueueCollectOffer;
					menuScript.Init(ret);
				}
			}
		}
		else
		{
			base.Select();
		}
	}

	/// <summary>
	/// Hides the slots, shows idle, and spawns the first reward of the queue head one cell
	/// diagonally from the building's grid origin; a building at (10,4) spawns at (11,5). Returns
	/// early when nothing is complete or the recipe has no reward.
	/// </summary>
	public void HatchCompletedMonster()
	{
		SetResultSlotsEnabled(false);
		if (this.idleAnim != null)
		{
			SetAnimation(this.idleAnim.GetAnimation(InstanceItem.getLevel()));
		}

		CraftingProgress progress;
		bool progressExists = GameServerState.Instance.craftingProgress(InstanceItem, out progress);
		if(progress.complete == 0)
		{
			return;
		}
		RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(progress.queuedItems[0]);
		if (recipe.getRewards().Count == 0)
			return;
		EntityStatic monster = recipe.getRewards()[0].getStaticData();

		int spawnX = GridObj.GridX + 1;
		int spawnY = GridObj.GridY + 1;
		// Creation is asynchronous; selection, move mode and the placement subscription happen in
		// the callback, only once the monster object exists.
		StartCoroutine(grid.CreateEntityAtAsync(monster, GridObj.GridChunk, spawnX, spawnY, true, true, x =>
		{
			grid.SelectedEntity = x;
			x.StartMoving();
			this.Grid.ObjectPlacementSubmission += Grid_ObjectPlacementSubmission;

			x.Show();
		}));
	}

	private void SetResultSlotsEnabled(bool enabled)
	{
		for (int i = 0; i < resultSlots.Count; i++)
		{
			resultSlots[i].gameObject.SetActive(enabled);
		}
	}

	/// <summary>
	/// Sells the head of the queue using the preset offer, or else the best offer. On NONE or
	/// INSUFFICIENT_BEDS, the rewards are read before the command executes, shown on the HUD and
	/// then handed back through ReturnInventoryEntityList.
	/// </summary>
	public void SellCompletedMonster()
	{
		GameCraftQueueSell command = GameServerState.Instance.craftQueueSell(InstanceItem);
		if (CraftQueueSellOffer == null)
		{
			CraftQueueSellOffer = GameServerState.Instance.findBestOffer(command, false);
		}
		GameServerState.Instance.applyOffer(command, CraftQueueSellOffer);

		ServerCommand.ValidationCode validation = GameServerState.Instance.commandValidate(command);
		if (validation == ServerCommand.ValidationCode.NONE || validation == ServerCommand.ValidationCode.INSUFFICIENT_BEDS)
		{
			IList<InventoryEntity> entityList = GameServerState.Instance.commandReward(command);
			GameServerState.Instance.commandExecute(command);
			// Dropping the held animation lets Tick load the next queued monster's animation.
			MonsterIslandRefList.Unload();
			hatchingMonsterAnim = null;
			UIManager.Instance.hud.ItemGained(this.gameObject, entityList, false);
			GameServerState.ReturnInventoryEntityList(entityList);

			TriggerOnCraftCollect(this, null);
			UpdateResultSlotContent();

		}
		CraftQueueSellOffer = null;
	}

	/// <summary>
	/// A confirmed placement runs collect at the chosen chunk, cell and flip, and only NONE
	/// succeeds. On success the moving UI entity is bound to the returned world entity, and
	/// favourites are refreshed. On failure the moving entity is destroyed and a notification key
	/// is shown, e.g. "ERROR_INVALID_LOCATION". A cancelled placement just cancels it. Every path
	/// deselects, unsubscribes and restores the slots.
	/// </summary>
	protected override void Grid_ObjectPlacementSubmission(Grid.ObjectPlacementArgs args)
	{
		if (args.Confirmed)
		{
			GameHatcherCollect command = GameServerState.Instance.hatcherCollect(
				InstanceItem, args.Chunk.chunkId, args.GridX, args.GridY, args.Flipped);

			if (HatcherCollectOffer == null)
			{
				HatcherCollectOffer = GameServerState.Instance.findBestOffer(command, false);
			}
			GameServerState.Instance.applyOffer(command, HatcherCollectOffer);


			// The reward list is taken before validation and returned at the end of the confirmed
			// branch, whichever way validation went.
			IList<InventoryEntity> entityList = GameServerState.Instance.commandReward(command);
			ServerCommand.ValidationCode validation = GameServerState.Instance.commandValidate(command);
			if (validation == ServerCommand.ValidationCode.NONE)
			{
				WorldEntity result = GameServerState.Instance.hatcheryExecute(command);

				if (result != null)
				{
					this.Grid.MovingEntity.GetComponent<UIGameEntity>().InstanceItem = result; 
					this.Grid.MoveGameEntity();
					GameServerState.Instance.getPlayerOptions().SetEntityNew(result.getStaticData(), false);
				}
                
				MonsterIslandRefList.Unload();
				hatchingMonsterAnim = null;

				// Listeners get a single item of the placed entity's type with count 1.
				TriggerOnCraftCollect(this, new List<InventoryEntity>(new InventoryEntity[] { new InventoryEntity(args.EntityStatic.getDatabaseID(), 1) }));

				GameEntityRefreshFavorite refreshCommand = GameServerState.Instance.refreshFavorites(0);
				Offer prefOffer = GameServerState.Instance.findBestOffer(refreshCommand, false);
				GameServerState.Instance.applyOffer(refreshCommand, prefOffer);
				ServerCommand.ValidationCode refreshValidation = GameServerState.Instance.commandValidate(refreshCommand);
				if (refreshValidation == ServerCommand.ValidationCode.NONE)
				{
					GameServerState.Instance.commandExecute(refreshCommand);
				}
			}
			else
			{
				if (activeAnim != null)
				{
					SetAnimation(this.activeAnim.GetAnimation(InstanceItem.getLevel()));
				}
				args.Chunk.Owner.DestroyMovingEntity();

				UIManager.Instance.DisplayNotification("ERROR_" + validation.ToString());
			}

			GameServerState.ReturnInventoryEntityList(entityList);
		}
		else
		{
			this.Grid.CancelPlaceGameEntity();
			if (activeAnim != null)
			{
				SetAnimation(this.activeAnim.GetAnimation(InstanceItem.getLevel()));
			}
		}

		// If the grid has this hatchery selected, the grid deselects it; otherwise it deselects
		// itself.
		if (Grid.SelectedEntity == this)
		{
			Grid.DeselectEntity();
		}
		else
		{
			Deselect();
		}

		// Unsubscribing here pairs with the subscription in HatchCompletedMonster, so later
		// placements don't reach this hatchery.
		this.Grid.ObjectPlacementSubmission -= Grid_ObjectPlacementSubmission;

		UpdateResultSlotContent();
		SetResultSlotsEnabled(true);
	}

	/// <summary>
	/// The empty-queue context is selectedContext; anything queued gives activeContext.
	/// </summary>
	protected override ContextStatic SelectedContext()
	{
		CraftingProgress progress;
		bool progressExists = GameServerState.Instance.craftingProgress(InstanceItem, out progress);
		return (progress.queued == 0) ? selectedContext : activeContext;
	}
	
	
	/// <summary>
	/// Shows speed bonuses as table percent minus 100; percents of 120 at the current level and 140
	/// at the next give "20% -&gt; 40%".
	/// </summary>
	protected override string GetUpgradeStat()
	{
		XPTable primaryXp = (InstanceItem.getStaticData() as StructureStatic).levelSpeed.Object;

		int nextXp = primaryXp.tableValueAsPercent(InstanceItem.getLevel() + 1) - 100;

		return primaryXp.tableValueAsPercent(InstanceItem.getLevel()) - 100 + "% -> " + nextXp + "%";
	}

	public override void Tick()
	{
		CraftingProgress progress;
		bool progressExists = GameServerState.Instance.craftingProgress(InstanceItem, out progress);

		// Loads only when nothing is held, something is queued and no request is pending, so at
		// most one load is in flight. If no island entry matches, this retries on later Ticks.
		if (hatchingMonsterAnim == null && progress.queued > 0 && !requestManager.IsLoading)
		{
			RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(progress.queuedItems[0]);
			EntityStatic ret = GameServerState.Instance.getStaticData().getItemByID(recipe.getRewards()[0].getDatabaseID());
			LoadMonsterDisplayAnim(ret);
		}
		else if (progress.queued == 0 && hatchingMonsterAnim != null)
		{
			hatchingMonsterAnim = null;
			MonsterIslandRefList.Unload();
		}
		// Each slot gets the wiggle controller once, and it wiggles only while the building shows
		// its idle animation for the current level.
		for (int i = 0; i < resultSlots.Count; i++)
		{
			if (resultSlots[i].getAnimator() == null)
			{
				resultSlots[i].SetAnimation(eggWiggleAnim);
			}
			if (resultSlots[i].getAnimator() != null)
			{
				resultSlots[i].getAnimator().enabled = (bool)(animRenderer.AnimData == idleAnim.GetAnimation(InstanceItem.getLevel()));
			}
		}

		base.Tick();
	}

	/// <summary>
	/// Scans the monster's island entries for the current island and starts a load for the first
	/// match only.
	/// </summary>
	private void LoadMonsterDisplayAnim(EntityStatic entityStatic)
	{
		{
			MonsterDataContainer mdc = GameServerState.Instance.getStaticData().monsterContainer(entityStatic.getDatabaseID());
			IslandDataContainer currentIsland = GameStateManager.Instance.GetCurrentIsland();

			foreach (MonsterDataContainer.IslandEntry entry in mdc.IslandData)
			{
				IslandDataContainer entryIsland = GameServerState.Instance.getStaticData().islandContainer(entry.island.Id);
				if (entryIsland == currentIsland)
				{
					//load animations
					requestManager.startRequest(this, entry.data.IslandMonsterData,
						delegate(ObjectRef<MonsterDataIsland> objRef, MonsterDataIsland mdi)
					{
						// When destroyed, only the loaded data is released.
						if (this == null)
						{
							// If the hatchery was destroyed before the load finished, the
							// reference is still recorded and released at once, so the data is not
							// kept alive.
							MonsterIslandRefList.Add(objRef);
							MonsterIslandRefList.Unload();
							return;
						}
						MonsterIslandRefList.Add(objRef);
						hatchingMonsterAnim = mdi.DefaultAnimation;
						if (HatchingMonsterAnimLoaded != null)
						{
							HatchingMonsterAnimLoaded(hatchingMonsterAnim);
						}
					});

					break;
				}
			}
		}
	}

	/// <summary>
	/// Reuses the HUD's existing icon for this entity; otherwise it instantiates the prefab,
	/// initialises it, reparents it and registers it with the HUD.
	/// </summary>
	public override GameObject CreateNotificationObject()
	{
		NotificationIcon icon = UIManager.Instance.hud.GetNotificationIconForEntity(this);
		if (icon != null)
		{
			return icon.gameObject;
		}
		else
		{
			GameObject obj = GameObject.Instantiate(notificationPrefab);
			icon = obj.GetComponent<NotificationIcon>();
			icon.Init(this);

			ReparentNotifiation(obj);
			RegisterNotification(icon);
			return obj;
		}

	}

	protected override void OnDestroy()
	{
		// Releases any monster data still held before the base teardown.
		MonsterIslandRefList.Unload();

		base.OnDestroy();
	}

}
