/*
 * Runs a hotel building with a storage mode in which the player taps island monsters to mark them
 * for storing. BeginStoring swaps the hotel menu for the storing menu and hides HUD parts. It also
 * subscribes to the grid's forwarded selections, puts a selection icon over each monster and zooms
 * the camera fully out. Each tap toggles a monster in selectedEntities, updates its icon, plays a
 * punch tween and raises OnEntitySelectionUpdated. ConfirmStoring stores every selected monster
 * before EndStoring, while CancelStoring only ends. EndStoring undoes the setup and reopens the
 * hotel menu. Tick also collects a finished recipe automatically when it rewards the structure
 * upgrade.
 */
using DG.Tweening;
using Game;
using Game.Shared;
using Game.Shared.Command;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class UIHotel : UIStructure {

    [ShowInInspector]
    public GameObject selectionIconPrefab;

	/// <summary>
	/// Kept in tap order; iconMapping holds one icon per monster present when storing began, and
	/// tweenMapping holds an entity's punch tween until it completes.
	/// </summary>
	private List<UIGameEntity> selectedEntities;
	private Dictionary<UIGameEntity, EntitySelectionIcon> iconMapping;
	private Dictionary<UIGameEntity, Tween> tweenMapping;

    /// <summary>
    /// Builds a store command with its best offer applied at construction; UpdateCommandValidity
    /// revalidates it and tints the monster white on NONE or red on any other code.
    /// </summary>
    public class EntityStorageSelectionProperties
    {
        private UIGameEntity gameEntity;
        private EntitySelectionIcon selectionIcon;
        private bool selected;
        private GameEntityStorage storageCommand;

        public EntityStorageSelectionProperties(UIGameEntity entity)
        {
            gameEntity = entity;
            selected = false;
			storageCommand = GameServerState.Instance.storeItem(entity.InstanceItem);
			Offer storageOffer = GameServerState.Instance.findBestOffer(storageCommand, false);
			GameServerState.Instance.applyOffer(storageCommand, storageOffer);
		}

        public ServerCommand.ValidationCode UpdateCommandValidity()
        {
			ServerCommand.ValidationCode validation = GameServerState.Instance.commandValidate(storageCommand);
			if (validation == ServerCommand.ValidationCode.NONE)
			{
				gameEntity.GetAnimRenderer().TintColor = Color.white;
			}
			else
			{
				gameEntity.GetAnimRenderer().TintColor = Color.red;
			}

			return validation;
		}
    }

	public delegate void OnEntitySelectionUpdatedDelegate();
	public event OnEntitySelectionUpdatedDelegate OnEntitySelectionUpdated;

	public List<UIGameEntity> SelectedEntities
	{
		get
		{
			return selectedEntities;
		}
	}
	protected override void Awake()
	{
		base.Awake();

		selectedEntities = new List<UIGameEntity>();
		iconMapping = new Dictionary<UIGameEntity, EntitySelectionIcon>();
		tweenMapping = new Dictionary<UIGameEntity, Tween>();
	}

	protected override void DisplayMenu()
    {
		// Only display the menu if the current menu isn't a hotel menu
	    if (activeMenu == null || activeMenu.GetComponent<HotelMenuScript>() == null)
	    {
		    // EndStoring also calls this after popping the storing menu, which brings the hotel
		    // menu back.
		    activeMenu = UIManager.Instance.PushMenu("menu_hotel");
		    MenuScript script = activeMenu.GetComponent<MenuScript>();
		    script.target = this;
		    script.Init();

		    activeMenu = script.gameObject;
	    }
    }

	public override void Tick()
	{
		base.Tick();

		//check for house upgrade offer
		CraftingProgress progress;
		bool progressExists = GameServerState.Instance.craftingProgress(InstanceItem, out progress);

		// Only the head of the queue is checked; if any of its rewards is the player's structure
		// upgrade entity, rewards are collected without waiting for the player.
		if (progress.complete > 0)
		{
			RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(progress.queuedItems[0]);
			bool upgradeReward = false;

			for (int i = 0; i < recipe.getRewards().Count; i++)
			{
				if (recipe.getRewards()[i].getStaticData() == GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureUpgrade())
				{
					upgradeReward = true;
					break;
				}
			}

			if (upgradeReward)
			{
				CollectRewards();
			}
		}
	}

	public void BeginStoring()
	{
		Debug.Log("Storing...");
	    if (activeMenu != null)
	    {
		    UIManager.Instance.PopSpecificMenu(activeMenu); 
	    }
		
	    activeMenu = UIManager.Instance.PushMenu("menu_hotel_storing");
	    HotelStoringMenuScript script = activeMenu.GetComponent<HotelStoringMenuScript>();
	    script.target = this;
	    script.Init();

		// The context bar shows activeContext while storing; EndStoring switches it back to
		// selectedContext.
		UIManager.Instance.hud.contextbar_.QueueContext(this.gameObject, this, activeContext);

		SetHUDComponentsVisible(false);

		UIManager.Instance.hud.fadeNotifications(false);

		// This subscription must be matched by the one removed in EndStoring; otherwise taps would
		// keep toggling selections after storing ends.
		Grid.ObjectSelectionForwarding += Grid_ObjectSelectionForwarding;

		// Icons must exist before any tap, because the selection handler looks monsters up in
		// iconMapping.
		CreateSelectionIcons();

        CameraScroller scroller = UnityEngine.Camera.main.GetComponent<CameraScroller>();
        // Zooming fully out shows as many monsters as the camera allows while selecting.
        scroller.ZoomTo(scroller.maxZoom);
	}

	public void ConfirmStoring()
	{
		foreach (UIGameEntity entity in selectedEntities)
		{
			// Each selected monster is stored through the grid, in tap order, before the mode is
			// torn down.
			Grid.StoreGameEntity(entity);
		}

		EndStoring();
	}

	public void CancelStoring()
	{
		EndStoring();
	}

	private void EndStoring()
	{
		Debug.Log("End storing.");
		UIManager.Instance.hud.contextbar_.QueueContext(this.gameObject, this, selectedContext);
		UIManager.Instance.hud.fadeNotifications(true);
		if (activeMenu != null)
		{
			UIManager.Instance.PopSpecificMenu(activeMenu.gameObject); 
		}

		DestroySelectionIcons();
		selectedEntities.Clear();

		SetHUDComponentsVisible(true);

		Grid.ObjectSelectionForwarding -= Grid_ObjectSelectionForwarding;

		DisplayMenu();
	}

	private void SetHUDComponentsVisible(bool visible)
	{
		UIManager.Instance.hud.SetHUDComponentsEnabled(visible, UIManager.Instance.hud.storageModeTogglable);
	}

	/// <summary>
	/// A tapped object resolves to its entity directly or through a selection relay, and only
	/// monsters count. A second tap on the same monster removes it again.
	/// </summary>
	private void Grid_ObjectSelectionForwarding(GameObject go)
	{
		if (go == null) return;

		UIGameEntity entity = go.GetComponent<UIGameEntity>();
		if (entity == null)
		{
			GameObjectSelectionRelay relay = go.GetComponent<GameObjectSelectionRelay>();
			if (relay != null)
			{
				entity = relay.gameEntity;
			}
		}

		if (entity != null && entity is UIMonster)
		{
			Debug.Log("Selecting: " + entity.EntityName);

			if (selectedEntities.Contains(entity))
			{
				selectedEntities.Remove(entity);
				iconMapping[entity].SetSelected(false);
			}
			else
			{
				selectedEntities.Add(entity);
				iconMapping[entity].SetSelected(true);
			}

			StartCoroutine(DoPokeAnim(entity));

			if (OnEntitySelectionUpdated != null)
			{
				OnEntitySelectionUpdated();
			}
		}
	}

    private void CreateSelectionIcons()
    {
		IEnumerable<WorldEntity> worldEntities = GameServerState.Instance.getIslandItems(GameStateManager.Instance.GetCurrentIsland().getDatabaseID());

		foreach (WorldEntity entity in worldEntities)
		{
			// Only monsters that already have a UI entity in the grid's island map get an icon.
			if (entity is Monster && Grid.IslandEntityMap.ContainsKey(entity.getInstanceId()))
			{
				UIGameEntity uiEntity = Grid.IslandEntityMap[entity.getInstanceId()];

                GameObject iconObject = GameObject.Instantiate(selectionIconPrefab);
				iconObject.transform.parent = uiEntity.WorldHUDRoot();
				iconObject.transform.localPosition = uiEntity.NotificationOffset;
				iconObject.transform.localRotation = Quaternion.identity;
				iconObject.transform.localScale = Vector3.one;

                EntitySelectionIcon icon = iconObject.GetComponent<EntitySelectionIcon>();
				icon.SetSelected(false);
				// One sorting order above the monster, so the icon draws on top; its flip matches
				// the monster's.
				icon.SetOrder(uiEntity.GetAnimRenderer().SortingLayerOrder + 1);
				icon.SetFlipped(entity.getFlip());

                iconMapping[uiEntity] = icon;
            }
		}
	}

	private void DestroySelectionIcons()
	{
		foreach (UIGameEntity uiEntity in iconMapping.Keys)
		{
			GameObject.Destroy(iconMapping[uiEntity].gameObject);
		}
		iconMapping.Clear();
	}

	/// <summary>
	/// Resets extra scale to one, then either restarts the entity's running punch or starts a new
	/// 0.6 s punch (vibrato 8, elasticity 0.8). The tween removes itself from tweenMapping on
	/// completion, so rapid taps restart one tween instead of stacking.
	/// </summary>
	private IEnumerator DoPokeAnim(UIGameEntity entity)
	{
		float elasticity = .8f;
		int vibrato = 8;
		float duration = .6f;
		Vector3 direction = new Vector3(0.065f, -0.1f);

		entity.VisualExtraScale = Vector3.one;

		if (tweenMapping.ContainsKey(entity) && tweenMapping[entity] != null && !tweenMapping[entity].IsComplete())
		{
			tweenMapping[entity].Restart(true);
		}
		else
		{
			tweenMapping.Add(entity, DOTween.Punch(
				delegate() { return entity.VisualExtraScale;  },
				delegate(Vector3 x) { entity.VisualExtraScale = x; entity.UpdateAnimScale(); },
				direction, duration, vibrato, elasticity).OnComplete(delegate() {
					tweenMapping.Remove(entity);
				}));
		}
		yield return tweenMapping[entity].WaitForCompletion();
	}

	public override string CreateUpgradeDescription()
	{
		string retStr = string.Empty;

		retStr = SOLVEDEXLocalization.Instance.getString(upgradeRefId);

		// Replaces the {UPGRADABLE_STAT} token in the localized text; "Beds: {UPGRADABLE_STAT}"
		// becomes, say, "Beds: 4 -> 6".
		Regex regEx = new Regex(@"\{UPGRADABLE_STAT\}");

		retStr = regEx.Replace(retStr, GetUpgradeStat());

		return retStr;
	}

	protected override string GetUpgradeStat()
    {
		// Bed counts come from the hotel beds table at the current and the next level.
		XPTable table = GameServerState.Instance.getStaticData().getPlayerStaticState().getHotelBeds();
		int bedVal = table.tableInt(InstanceItem.getLevel());
		int nextBedVal = table.tableInt(InstanceItem.getLevel() + 1);
		return bedVal.ToString() + " -> " + nextBedVal.ToString();
    }
}
