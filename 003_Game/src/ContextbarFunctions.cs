/*
 * Rebuilds and animates a context bar and runs the actions its buttons trigger. Populate builds
 * button objects from a context's visible and hidden lists. QueueContext, Hide, Show, Expand,
 * Contract and Resize drive the bar's position, width and rotation tweens, and Contract reverses
 * the width tween that Expand set up. The remaining methods act on the static Grid's selected or
 * moving entity and push or pop menus through UIManager, often recording the pushed menu as the
 * entity's ActiveMenu so later actions can pop it. BuyMonster either opens the store on the
 * current island or, for another island, adds it when needed and opens the store after a scene
 * transition.
 */
using System;
using System.Collections.Generic;
using Prime31.TransitionKit;
using UnityEngine;
using EntityStatic = Game.EntityStatic;
using ContextStatic = Game.ContextStatic;
using ContextButtonStatic = Game.ContextButtonStatic;
using LeaderboardMenuScript = Game.LeaderboardMenuScript;

public class ContextbarFunctions
{
    /// <summary>
    /// Shared by every instance; nearly every entity action reads SelectedEntity or MovingEntity
    /// from it, so it has to be assigned before any button action runs.
    /// </summary>
    public static Grid Grid;

    public ContextbarFunctions()
    {
    }

    //How the contextbar gets populated
    //for each button you load in the function based on the context's string
    //it will do all the contextbar manipulation to display the buttons
    //if you want to add extra functionality to an individual button you can do so here
    //e.g. disabling a button if the player doesn't have a dependancy
    public void Populate(ContextStatic contextStatic, ContextBarScript contextBar)
    {
        // When a selection is required but missing, the method returns before anything is touched,
        // so the bar keeps its old buttons and ActiveContext stays unchanged.
        if (contextStatic.RequiresSelection && SelectedEntity() == null)
        {
            // no selected entity so no need to display the contextbar
            return;
        }

        List<ContextButtonStatic> visibleButtons = contextStatic.VisibleButtons;
        List<ContextButtonStatic> hiddenButtons = contextStatic.HiddenButtons;

        //setup grid and delete old buttons
        UIGrid buttonGrid = contextBar.ButtonGrid;
        // Runs before the two loops, which reject any button whose name is already a key in
        // ButtonDictionary.
        contextBar.DestroyButtonInstances();

        //Create new buttons
        for (int i = hiddenButtons.Count - 1; i >= 0; --i)
        {
            // The list is walked from the end and a name already present is logged and skipped.
            // For hidden [A, B, A], index 2's A is created, then B, and index 0's A is dropped, so
            // the last duplicate in list order wins.
            if (contextBar.ButtonDictionary.ContainsKey(hiddenButtons[i].name))
            {
                Debug.Log("ERROR. Trying to add duplicate contextbar button.");
                continue;
            }
            //instantiate
            GameObject buttonObject = contextBar.AddChild(buttonGrid.gameObject, contextBar.buttonPrefab_.gameObject);
            //Initialize
            buttonObject.GetComponent<ContextBarButtonScript>().Init(contextBar, hiddenButtons[i]);
            //add to members
            buttonObject.name = hiddenButtons[i].name;
            // Buttons are keyed by name in ButtonDictionary, and hidden ones are counted through
            // HiddenButtons when Expand computes the full width.
            contextBar.ButtonDictionary.Add(hiddenButtons[i].name, buttonObject.GetComponent<ContextBarButtonScript>());
            contextBar.HiddenButtons.Add(buttonObject);
        }

        // Visible buttons are created after hidden ones, so a name that appears in both lists
        // keeps its hidden button and the visible copy is skipped with the error log.
        for (int i = visibleButtons.Count - 1; i >= 0; --i)
        {
            if (contextBar.ButtonDictionary.ContainsKey(visibleButtons[i].name))
            {
                Debug.Log("ERROR. Trying to add duplicate contextbar button.");
                continue;
            }
            //instantiate
            GameObject buttonObject = contextBar.AddChild(buttonGrid.gameObject, contextBar.buttonPrefab_.gameObject);
            //Initialize
            buttonObject.GetComponent<ContextBarButtonScript>().Init(contextBar, visibleButtons[i]);
            //add to members
            buttonObject.name = visibleButtons[i].name;
            contextBar.ButtonDictionary.Add(visibleButtons[i].name, buttonObject.GetComponent<ContextBarButtonScript>());
            // The count of VisibleButtons sets the collapsed width in Resize.
            contextBar.VisibleButtons.Add(buttonObject);
        }
        // Layout runs once, after every child has been added, so the grid places all new buttons
        // in one pass.
        buttonGrid.Reposition();

        // Sizing happens after both loops because the width depends on how many visible buttons
        // were actually created.
        contextBar.Resize();

        // The expand toggle is only shown when the context has hidden buttons to reveal.
        if (hiddenButtons.Count == 0)
            contextBar.expandBtn_.SetActive(false);
        else
            contextBar.expandBtn_.SetActive(true);

        //set context 
        contextBar.QueuedContext = null;
        // Clearing QueuedContext marks the queue as consumed, and QueueContext compares new
        // requests against ActiveContext to decide whether the bar has to animate away.
        contextBar.ActiveContext = contextStatic;

        //Animate contextbars position
        if (!contextBar.Disabled)
            contextBar.Show();
    }


    /// <summary>
    /// Records the requested context, then hides the bar only when it differs from the active one,
    /// with OffscreenTransitionComplete registered as a one-shot on the position tween's finish.
    /// Queueing the already active context just sets QueuedContext with no animation.
    /// </summary>
    public void QueueContext(ContextStatic contextStatic, ContextBarScript contextBar)
    {
        contextBar.QueuedContext = contextStatic;

        //if contextStatic isn't being used
        if (contextBar.QueuedContext != contextBar.ActiveContext)
        {
            //if there's an already animated object, this event will be consumed by it instead
            EventDelegate.Add(contextBar.PositionTween.onFinished, contextBar.OffscreenTransitionComplete, true);
            // Plays the position tween in reverse, so the callback added above fires once the bar
            // is offscreen.
            contextBar.Hide();
        }
    }

    /// <summary>
    /// Presses while a tween is running are ignored, so expand and contract animations cannot be
    /// started on top of each other.
    /// </summary>
    public void ResizeButtonPressed(ContextBarScript contextBar)
    {
        if (!contextBar.Tweening())
        {
            if (contextBar.Expanded)
                contextBar.Contract(true);
            else
                contextBar.Expand(true);
        }
    }

    public void PushMenu(String menuName)
    {
        UIManager.Instance.PushMenu(menuName, null);
    }

    public void PopAllAndPush(String menuName)
    {
        UIManager.Instance.PopAll();
        UIManager.Instance.PushMenu(menuName, null);
    }

    public void PopMenu()
    {
        UIManager.Instance.PopMenu();
    }

    /// <summary>
    /// Collapsed width is cell width times visible buttons plus the clipping panel's left anchor
    /// offset. For example, 80 × 3 + 20 gives 260, and the cast truncates any fraction.
    /// </summary>
    public void Resize(ContextBarScript contextBar)
    {
        float buttonSpacing = contextBar.ButtonGrid.cellWidth;
        int numVisibleButtons = contextBar.VisibleButtons.Count;
        int clippingPanelOffset = contextBar.ClippingPanel.leftAnchor.absolute;
        float width = buttonSpacing * numVisibleButtons + clippingPanelOffset;
        //now we know how much space to let the width tween go to
        contextBar.GetComponent<UIWidget>().width = (int)width;
    }

    public void Hide(ContextBarScript contextBar)
    {
        // Contract before going offscreen
        if (contextBar.Expanded) contextBar.Contract(true);
        // Contract is triggered first so the width shrinks back while the bar moves offscreen.
        contextBar.PositionTween.PlayReverse();
    }

    public void Show(ContextBarScript contextBar)
    {
        contextBar.PositionTween.PlayForward();
        // The clipping panel is rebuilt and refreshed after the bar starts moving back on, so the
        // new buttons are drawn correctly inside it.
        contextBar.clippingPanel_.RebuildAllDrawCalls();
        contextBar.clippingPanel_.Refresh();
    }

    /// <summary>
    /// Expanded width covers every button plus the margin the widget already has outside the
    /// clipping panel. With a cell width of 80, 3 visible and 2 hidden buttons, a widget width of
    /// 260 and a panel width of 240, diff is 20 and the width is 80 × 5 + 20 = 420.
    /// </summary>
    public  void Expand(ContextBarScript contextBar)
    {
        //calculate required parameters
        float buttonSpacing = contextBar.ButtonGrid.cellWidth;
        int numVisibleButtons = contextBar.VisibleButtons.Count;
        int numHiddenButtons = contextBar.HiddenButtons.Count;
        float diff = contextBar.GetComponent<UIWidget>().width - contextBar.ClippingPanel.width;
        float width = buttonSpacing * (numVisibleButtons + numHiddenButtons) + diff;
        //set up a width tween to happen in the expand
        TweenWidth widthTween = contextBar.WidthTween;
        // Capturing the current width as the start lets Contract's PlayReverse return exactly to
        // the collapsed size.
        widthTween.SetStartToCurrentValue();
        widthTween.to = (int)width;
        widthTween.enabled = true;
        widthTween.PlayForward();
        //orientate the image
        contextBar.RotationTween.PlayForward();
        //save expanded value so we can reverse the above tweens easily
        contextBar.Expanded = true;
    }

    /// <summary>
    /// Relies on the WidthTween that Expand configured; playing it in reverse runs back to the
    /// start width captured there.
    /// </summary>
    public  void Contract(ContextBarScript contextBar)
    {
        //play above width tween in reverse
        contextBar.WidthTween.enabled = true;
        contextBar.WidthTween.PlayReverse();
        //reverse image orientation
        contextBar.RotationTween.PlayReverse();
        contextBar.Expanded = false;
    }


	// Player wants to move a building
	public void MoveObject()
    {
        // The entity's own menu is popped only when it is on top, so an unrelated menu is left
        // alone. The entity is then lifted and the bar is queued to show the entity's
        // movingContext.
        if (Grid.SelectedEntity != null)
        {
            //Hide off screen, dont clear context
            if (Grid.SelectedEntity.ActiveMenu == UIManager.Instance.TopMenu())
                UIManager.Instance.PopMenu();

            Grid.LiftGameEntity(Grid.SelectedEntity);
            UIManager.Instance.hud.contextbar_.QueueContext(Grid.SelectedEntity.gameObject, Grid.SelectedEntity,
                Grid.SelectedEntity.GetComponent<UIGameEntity>().movingContext);
        }
    }


    public void ConfirmMove(ContextBarScript contextBar)
    {
        if (Grid.MovingEntity != null)
        {
            // After placing, the default context is shown only if nothing was queued, so a context
            // queued meanwhile is not replaced.
            Grid.ConfirmPlaceObject();
            if (UIManager.Instance.hud.contextbar_.QueuedContext == null)
                UIManager.Instance.hud.contextbar_.ShowDefault();
        }
    }

    public void CancelMove(ContextBarScript contextBar)
    {
        if (Grid.MovingEntity != null)
        {
            // Same as ConfirmMove, but CancelPlaceObject is called instead of ConfirmPlaceObject.
            Grid.CancelPlaceObject();
            if (UIManager.Instance.hud.contextbar_.QueuedContext == null)
                UIManager.Instance.hud.contextbar_.ShowDefault();
        }
    }

	public void DisplaySellConfirmation() 
	{
		if (Grid.SelectedEntity != null)
        {
            // The null check keeps the code from popping when ActiveMenu is null and TopMenu also
            // returns null, since those two values would otherwise compare equal.
            if (Grid.SelectedEntity.ActiveMenu != null && Grid.SelectedEntity.ActiveMenu == UIManager.Instance.TopMenu())
                    UIManager.Instance.PopMenu();

            Grid.SelectedEntity.SellEntity();            
        }
	}
	
    public void ShowInfo()
    {
        // Whatever menu is on top is popped unconditionally before the info menu is pushed.
        UIManager.Instance.PopMenu();
        GameObject infoMenu = UIManager.Instance.PushMenu("menu_info", null);
		
        if (infoMenu != null && Grid.SelectedEntity != null)
        //Initialize (selected object)
        {
            InfoMenuScript infoMenuScript = infoMenu.GetComponent<InfoMenuScript>();
            if (infoMenuScript != null)
            {
                infoMenuScript.Init(Grid.SelectedEntity);
                // Recording ActiveMenu lets MoveObject and DisplaySellConfirmation pop this info
                // menu when it is on top.
                Grid.SelectedEntity.ActiveMenu = infoMenu;
            }
        }
    }

    public void HideInfo()
    {
        // Acts only when the top menu is the info menu, then restores the default context.
        if (UIManager.Instance.TopMenu().GetComponent<InfoMenuScript>() != null)
        {
            UIManager.Instance.PopMenu();
            UIManager.Instance.hud.contextbar_.ShowDefault();
        }
    }

    // Show Market menu
    public void ShowStore()
    {
        //remove effects of not clearing these stacks
        UIManager.Instance.PopAll();
        UIManager.Instance.PushMenu("menu_blade", null);
        // TopMenu here is the blade menu that was just pushed, so it is the one initialised.
        UIManager.Instance.TopMenu().GetComponent<BladeMenuScript>().Init();
    }


    public  void UpgradeObject()
    {
        UIGameEntity entity = Grid.SelectedEntity;

        // Only entities with a UIStructure component can be upgraded. If the vault menu is on top
        // for a vault, it switches views in place instead of opening a new menu.
        if (entity.GetComponent<UIStructure>() != null)
        {
            //if its a vault whose menu is open we switch between views instead of actually upgrade
            UIVault vault = entity.GetComponent<UIVault>();
            VaultMenuScript vaultMenu = UIManager.Instance.TopMenu().GetComponent<VaultMenuScript>();
            if (vault != null && vaultMenu != null)
            {
                vaultMenu.ShowUpgradeMenu();
            }
            else //it is a structure so we need to do the upgrade
            {
                // Pops the current top menu before pushing the upgrade menu, which is then stored
                // as the entity's ActiveMenu.
                UIManager.Instance.PopMenu();
                if (entity != null)
                {
                    GameObject upgradeMenu = UIManager.Instance.PushMenu("menu_upgrade", null);
                    upgradeMenu.GetComponent<UpgradeMenuScript>().Init(Grid.SelectedEntity as UIStructure);

                    Grid.SelectedEntity.ActiveMenu = upgradeMenu;
                }
            }
        }
    }

	/// <summary>
	/// Empties the menu stack and puts the bar back to its default context.
	/// </summary>
	public void PopAll()
	{
		UIManager.Instance.PopAll();
		UIManager.Instance.hud.contextbar_.ShowDefault();
	}

	public void ShowAirship()
	{
	}

	public void ShowMap()
	{
		// Show Map menu
        GameObject mapMenu = UIManager.Instance.PushMenu("menu_map", null);
        mapMenu.GetComponent<MenuScript>().Init();
	}

	public void RemoveObstacle()
	{
        Grid.SelectedEntity.GetComponent<UIObstacle>().DestroyObstacle();
	}
	
	public void ForceUpgrade()
	{
	}
	
	public void ShowMarket()
	{
        UIManager.Instance.PushMenu("menu_market", null);
    }
		
	// Player wants to mute an object
	public void MuteObject()
	{
        Grid.SelectedEntity.GetComponent<UIGameEntity>().Mute();
	}

	/// <summary>
	/// Populate uses this to decide whether selection-dependent contexts can be shown.
	/// </summary>
	public UIGameEntity SelectedEntity()
	{
		return Grid.SelectedEntity;
	}

    // Player wants to speed up an object
	public void SpeedUpEntity()
	{
        Grid.SelectedEntity.GetComponent<UIGameEntity>().ConfirmSpeedUp();
	}

    //Mainly used for the menu where changes affect your orders
    //Player wants to change the thing they can build
    public void ResetOrder()
	{
        Grid.SelectedEntity.GetComponent<UIGameEntity>().RequestNewOrder();
	}

    //Whenever we need to pull up menus we need it in ContextBarFunctions for the contextbar to use it
    public void ShowFriends()
    {
        GameObject menu = UIManager.Instance.PushMenu("menu_friends", null);
        menu.GetComponent<MenuScript>().Init();
    }

	public void ShowLevelUp()
	{
		// Level up menu
		GameObject menu = UIManager.Instance.PushMenu("menu_levelup", null);
		menu.GetComponent<MenuScript>().Init();
	}

    public void ShowAddFriend()
    {
        // Acts only when the friends menu is on top; otherwise the press does nothing. The friend
        // actions below follow the same rule.
        FriendsMenuScript friendsMenuScript = UIManager.Instance.TopMenu().GetComponent<FriendsMenuScript>();
        if (friendsMenuScript != null)
        {
            friendsMenuScript.ShowAddFriend();
        }
    }

    public void ShowSyncFBFriends()
    {
        FriendsMenuScript friendsMenuScript = UIManager.Instance.TopMenu().GetComponent<FriendsMenuScript>();
        if (friendsMenuScript != null)
        {
            friendsMenuScript.ShowSyncFBFriends();
        }
    }

    public void ShowMyProfile()
    {
        FriendsMenuScript friendsMenuScript = UIManager.Instance.TopMenu().GetComponent<FriendsMenuScript>();
        if (friendsMenuScript != null)
        {
            friendsMenuScript.DisplayMyProfile();
        }
    }

	public void VisitRandom()
	{
		// Builds a visit command, attaches the offer chosen by findBestOffer and validates it.
		// Everything else, including leaving the current menus, runs only when validation passes.
		Game.Shared.Command.GameVisitFriend visitFriendCommand = Game.GameServerState.Instance.visitFriend (null, 0);
		Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(visitFriendCommand, false);
		Game.GameServerState.Instance.applyOffer (visitFriendCommand, offer);
		if (Game.GameServerState.Instance.isValidCommand (visitFriendCommand, true)) 
		{
			CameraScroller.SaveCameraSettings ();
			Game.GameServerState.Instance.commandExecute (visitFriendCommand);
			UIManager.Instance.PopAll ();
			GameObject menuObject = UIManager.Instance.PushMenu ("menu_loading_island", null);
			LoadingIslandMenu islandMenu = menuObject.GetComponent<LoadingIslandMenu> ();
			islandMenu.Init (UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ("LABEL_RANDOM_ISLAND"));
			// After the island load starts, the context bar is disabled while the loading menu
			// shows the localised label.
			UIManager.Instance.hud.contextbar_.Disable ();
		}
	}

	public void ViewTopIslands()
	{
		GameObject top = UIManager.Instance.TopMenu();
		// TopMenu may be null, so the component lookup is guarded.
		TopIslandsMenuScript TopIslandsMenu = top != null ? top.GetComponent<TopIslandsMenuScript>() : null;
		// When the top-islands menu is already on top nothing happens; otherwise the stack is
		// cleared and a fresh one is pushed and initialised.
		if (TopIslandsMenu == null)
		{
			UIManager.Instance.PopAll();
			// Top Islands menu
			TopIslandsMenu = UIManager.Instance.PushMenu("menu_topislands", null).GetComponent<TopIslandsMenuScript>();
			TopIslandsMenu.Init ();
		}
    }

    //Whenever we need to pull up menus we need it in ContextBarFunctions for the contextbar to use it
    public void ShowOptions()
    {
        GameObject menu = UIManager.Instance.PushMenu("menu_options", null);
        menu.GetComponent<MenuScript>().Init();
    }

	public void FlipMovingObject()
	{
		Grid.FlipMovingObject();
	}

    public void LeaveFriendIsland()
    {
        UIManager.Instance.LeaveFriendIsland();
    }

    public void DestroySelectedItem()
	{
		// Only the vault menu can destroy the selected item, so the call is ignored when another
		// menu is on top.
		VaultMenuScript vaultMenu = UIManager.Instance.TopMenu().GetComponent<VaultMenuScript>();
		if (vaultMenu != null)
		{
			vaultMenu.DestroySelectedItem();
		}
	}

    public void DisplaySatelliteHelp()
    {
        SatelliteHelpMenuScript help = UIManager.Instance.PushMenu("menu_satellite_help", null).GetComponent<SatelliteHelpMenuScript>();
        // The help menu is initialised for the current island and opens on the island-info tab,
        // with the monster-list tab turned off.
        help.Init(GameStateManager.Instance.GetCurrentIsland().getDatabaseID());
        help.SetVisibleCategory(SatelliteHelpMenuScript.Tabs.ISLAND_INFO);
        help.SetTabActive(SatelliteHelpMenuScript.Tabs.ISLAND_INFO, true);
        help.SetTabActive(SatelliteHelpMenuScript.Tabs.MONSTER_LIST, false);
        //disable going back to map
        help.allowMapMenu = false;
    }

    public void StoreDecoration()
    {

        UIGameEntity entity = Grid.SelectedEntity;

        // Only entities that have a UIStructure component are stored; other entities are left
        // unchanged.
        if(entity.GetComponent<UIStructure>() != null)
        {
            Grid.StoreGameEntity(entity);
        }

    }

    public void ToggleFavourite()
    {
        FriendsMenuScript friendsMenuScript = UIManager.Instance.TopMenu().GetComponent<FriendsMenuScript>();
        if (friendsMenuScript != null)
        {
            friendsMenuScript.ToggleFavourite();
        }
    }

    public void VisitIsland()
    {
        FriendsMenuScript friendsMenuScript = UIManager.Instance.TopMenu().GetComponent<FriendsMenuScript>();
        if (friendsMenuScript != null)
        {
            friendsMenuScript.VisitIsland();
        }
    }

    public void RemoveFriend()
    {
        FriendsMenuScript friendsMenuScript = UIManager.Instance.TopMenu().GetComponent<FriendsMenuScript>();
        if (friendsMenuScript != null)
        {
            friendsMenuScript.RemoveFriend();
        }
    }

    public void DeselectEntity()
    {
        if (Grid.SelectedEntity != null)
        {
            Grid.DeselectEntity();
        }
    }

    public void ShowLeaderboards()
    {
        // Pops the current top menu, then records the leaderboard menu as the entity's ActiveMenu
        // before initialising it.
        UIManager.Instance.PopMenu();

        //create menu object
        GameObject leaderboardMenu = UIManager.Instance.PushMenu("menu_leaderboards", null);
        Grid.SelectedEntity.ActiveMenu = leaderboardMenu;

        //provide the object reference
        leaderboardMenu.GetComponent<LeaderboardMenuScript>().Init(Grid.SelectedEntity);

    }
    public void ObservatoryGaze()
    {
        UIObservatory observatoryScript = Grid.SelectedEntity.GetComponent<UIObservatory>();
        if(observatoryScript != null)
        {
            observatoryScript.Gaze();
        }
    }

    public void SetFavourite()
    {
        // Both the selection and its UIMonster component are checked, so the call is a no-op for
        // other entities.
        if(Grid.SelectedEntity != null && Grid.SelectedEntity.GetComponent<UIMonster>() != null)
        {
            Grid.SelectedEntity.GetComponent<UIMonster>().SetFavourite();
        }
    }

    public void StoreEntity()
    {
        Grid.StoreEntity(Grid.SelectedEntity.GetComponent<UIGameEntity>());
    }

    public void BeginStoringMonsters()
    {
        Grid.SelectedEntity.GetComponent<UIHotel>().BeginStoring();
    }

    public void CancelStoring()
    {
        Grid.SelectedEntity.GetComponent<UIHotel>().CancelStoring();
    }

    public void ConfirmStoring()
    {
        Grid.SelectedEntity.GetComponent<UIHotel>().ConfirmStoring();
    }

    public void BuyZodiacMonster()
    {
        // Proceeds only when there is active board progress whose static data lists exactly one
        // prize. With zero or several prizes nothing is bought.
        if( Game.GameServerState.Instance.getActivePlayer().getActiveBoardProgress() != null &&
            Game.GameServerState.Instance.getActivePlayer().getActiveBoardProgress().getStaticData().prizes.Count == 1)
        {
            EntityStatic entity = Game.GameServerState.Instance.getStaticData().getItemByID(
                Game.GameServerState.Instance.getActivePlayer().getActiveBoardProgress().getStaticData().prizes[0].prizeId);

            if(entity != null)
            {
                // The prize item is bought on the zodiac island given by the player static state,
                // and only when the item ID resolves.
                BuyMonster(
                    Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland().getDatabaseID(),
                    entity.getDatabaseID());
            }


        }
    }

    /// <summary>
    /// When the target island is the current one, the store opens at once. Otherwise the island is
    /// added if the player does not own it yet, menus and crystals are cleared, and the store opens
    /// when the transition finishes.
    /// </summary>
    public static void BuyMonster(int islandId, int entityId)
    {
        if(GameStateManager.Instance.GetCurrentIsland() != null &&
            GameStateManager.Instance.GetCurrentIsland().getDatabaseID() == islandId)
        {
            UIManager.Instance.PopAll();
            GameObject bladeObject = UIManager.Instance.PushMenu("menu_blade", null);
            BladeMenuScript bladeMenu = bladeObject.GetComponent<BladeMenuScript>();
            // An unknown entity ID leaves focusEntity null, and the store then falls back to the
            // monster category.
            bladeMenu.focusEntity = Game.GameServerState.Instance.getStaticData().getItemByID(entityId);

            if (bladeMenu.focusEntity != null)
            {
                bladeMenu.InitToType(bladeMenu.focusEntity.getType());
            }
            else
            {
                bladeMenu.InitToType(Game.Shared.EntityType.MONSTER);
            }

        }
        else
        {
            Game.IslandStatic island = Game.GameServerState.Instance.getStaticData().island(islandId);

            // The island is only added when the player does not own it. If validation fails
            // nothing is loaded.
            if(!Game.GameServerState.Instance.hasIsland(island.getDatabaseID()))
            {
                Game.Shared.Command.GameAddIsland addIslandCmd = Game.GameServerState.Instance.addIsland(island.getDatabaseID());
                Game.Shared.Offer cheapestOffer = Game.GameServerState.Instance.findBestOffer(addIslandCmd,false);
                Game.GameServerState.Instance.applyOffer(addIslandCmd, cheapestOffer);

                Game.Shared.Command.ServerCommand.ValidationCode code = Game.GameServerState.Instance.commandValidate(addIslandCmd);
                if (code == Game.Shared.Command.ServerCommand.ValidationCode.kVALID)
                {
                    Game.GameServerState.Instance.commandExecute(addIslandCmd);
                }
                else
                {
                    return;
                }
            }

            // Runs after the ownership check, so it is reached only if the island was already
            // owned or was just added successfully.
            UIManager.Instance.PopAll();

            // Crystals are removed before the transition starts, while the current island is still
            // loaded.
            Game.GameServerState.Instance.getPlayerHiddenObjectState().RemoveAllCrystals();

            //Start island transition
            IslandTransition transition = new IslandTransition()
            {
                OnScreenObscured = () =>
                {
                    // Runs while the screen is covered: input is blocked, the old scene root is
                    // destroyed and the target island is loaded.
                    GameStateManager.Instance.SetInputEnabled(false);
                    if (GameStateManager.Instance.activeSceneRoot != null)
                    {
                        MonoBehaviour.Destroy(GameStateManager.Instance.activeSceneRoot);
                    }
                    GameStateManager.Instance.LoadIsland(island.getDatabaseID(), false);
                },
                OnTransitionComplete = () =>
                {
                    // Input is re-enabled and menus are cleared again before the store is pushed
                    // for the new island.
                    GameStateManager.Instance.SetInputEnabled(true);
                    UIManager.Instance.PopAll();
                    GameObject bladeObject = UIManager.Instance.PushMenu("menu_blade", null);
                    BladeMenuScript bladeMenu = bladeObject.GetComponent<BladeMenuScript>();

                    EntityStatic entity = Game.GameServerState.Instance.getStaticData().getItemByID(entityId);

                    // focusEntity is assigned only when the item resolves; when it is still null
                    // afterwards, InitToType falls back to the monster category.
                    if (entity != null)
                    {
                        bladeMenu.focusEntity = Game.GameServerState.Instance.getStaticData().getItemByID(entityId);
                    }

                    if (bladeMenu.focusEntity != null)
                    {
                        bladeMenu.InitToType(bladeMenu.focusEntity.getType());
                    }
                    else
                    {
                        bladeMenu.InitToType(Game.Shared.EntityType.MONSTER);
                    }

                }
            };//new IslandTransition()

            // The callbacks run later during the transition, so BuyMonster returns before the
            // island has loaded.
            TransitionKit.instance.transitionWithDelegate(transition);

        }//else
    }//BuyMonster

}//class
