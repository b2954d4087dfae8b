/*
 * Shows the store as a scrolling NGUI table of entity blades, one tab per entity category, and
 * closes when the player taps the world, drags an item onto the grid or presses back. Awake
 * subscribes to the tabs, grid, camera and HUD and reads which categories the current island
 * allows; Pop removes those same subscriptions. Init picks a category,
 * CategoryTab_CategorySelected filters that category's entities, and the Populate coroutine
 * recycles blades from a pool, fills and sorts the table, animates it in and may hand off to
 * FocusAsync. Update ticks the sale tags of all blades ever created, with a time gap between
 * ticks.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game;
using Game.Shared;
using Prime31.TransitionKit;
using UnityCommon;
using UnityEngine;
using Command = Game.Shared.Command;

public class BladeMenuScript : MenuScript
{
    /// <summary>
    /// Populate uses this only to pick the table padding and whether to fill the table at all;
    /// blades always come from RetrieveEntry.
    /// </summary>
    public enum EntryType
    {
        GameEntity,
        Recipe,
        Inventory
    }

    /// <summary>
    /// Vertical padding per entry type, written to table.padding.y before the table is filled.
    /// </summary>
    const int GAMEENTITY_Y_PADDING = 4;
    const int RECIPE_Y_PADDING = 10;
    const int INVENTORY_Y_PADDING = 0;
    /// <summary>
    /// Seconds between blade drop-in animations. Populate also waits this long before focusing, and
    /// FocusAsync waits this long between steps.
    /// </summary>
    const float ENTRY_RELEASE_DELAY = 0.1f;

    public GameObject gameEntityBladePrefab;
    public GameObject recipeBladePrefab;
    public GameObject inventoryBladePrefab;
    public BladeInfoScreenScript bladeInfoScreen;

    public UITable table;
    public Transform reparentTarget;
    public UIScrollView scrollView;
    public UIPanel contentPanel;
    public UIWidget fadedBacking;
    public GameObject loadingSpinner;

    // Categories
    public GameObject entityPool;
    public CategoryTab monsterTab;
    public CategoryTab structureTab;
    public CategoryTab decorationTab;

    public TweenPosition freeCurrencyTween;

    public event CategoryChangedDelegate CategoryChanged;
    public delegate void CategoryChangedDelegate();
    /// <summary>
    /// Found once in Awake and kept so Pop can unsubscribe from the same grid.
    /// </summary>
    Grid grid;
    /// <summary>
    /// Non-null while the player holds a blade; category switches are ignored until it is dropped.
    /// </summary>
    BladeEntryScript grabbedEntry;
    /// <summary>
    /// Categories the current island allows; filled by CollectPlacableTypes in Awake, so it must
    /// run before Init.
    /// </summary>
    List<EntityType> placableTypes;
    float selectedTint;
    float disabledTint;

    private EntityType activeCategory;
    public Game.Shared.EntityType ActiveCategory
    {
        get { return activeCategory; }
    }
    /// <summary>
    /// Set from outside before a populate; the first blade with the same database ID becomes the
    /// focus, and the field is then cleared so the focus happens only once.
    /// </summary>
    public EntityStatic focusEntity;

    // A class used to manage and quickly track sale tags on the store blades
    private SaleTags saleTags;
    /// <summary>
    /// Holds each blade's sale tag once, plus the server time of the last tick; LastUpdated starts
    /// invalid so the first Update ticks right away.
    /// </summary>
    private class SaleTags
    {
        private List<GameEntitySaleTag> saleTags;
        ServerTime lastUpdated;

        public SaleTags()
        {
            saleTags = new List<GameEntitySaleTag>();
            lastUpdated = ServerTime.InvalidTime();
        }

        /// <summary>
        /// The Contains check keeps the list free of duplicates, so a tag is never ticked twice per
        /// pass.
        /// </summary>
        public void Add( GameEntitySaleTag saleTag )
        {
            if ( !saleTags.Contains( saleTag ) )
            {
                saleTags.Add( saleTag );
            }
        }

        public void Remove( GameEntitySaleTag saleTag )
        {
            if ( saleTags.Contains( saleTag ) )
            {
                saleTags.Remove( saleTag );
            }
        }

        public List<GameEntitySaleTag> Tags
        {
            get { return saleTags; }
        }

        public ServerTime LastUpdated
        {
            get { return lastUpdated; }
            set { lastUpdated = value; }
        }
    }

    /// <summary>
    /// The free currency widget stays hidden until the tutorial is complete. Taps on the grid, grid
    /// object selection and camera taps all close the menu through PopMenuEventHandler, which also
    /// turns the context bar disabled here back on.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if ( !GameServerState.Instance.getPlayerTutorialComplete() )
        {
            freeCurrencyTween.gameObject.SetActive( false );
        }

        // Setup the category tabs
        monsterTab.Init();
        structureTab.Init();
        decorationTab.Init();

        // Attach to the category tab events
        monsterTab.CategorySelected += CategoryTab_CategorySelected;
        structureTab.CategorySelected += CategoryTab_CategorySelected;
        decorationTab.CategorySelected += CategoryTab_CategorySelected;

        UIManager.Instance.hud.ViewModeStatusChanged += UIManager_ViewModeStatusChanged;

        if ( target )
        {
            Camera.main.GetComponent<CameraScroller>().FocusOn( target, targetCameraOffset, targetCameraZoom, 1f );
        }

        UIManager.Instance.hud.contextbar_.Disable();

        // Attach to the camera scroller
        grid = FindObjectOfType<Grid>();
        grid.GridTouched += PopMenuEventHandler;
        grid.GridObjectSelected += PopMenuEventHandler;
        Camera.main.GetComponent<CameraScroller>().CameraTapped += PopMenuEventHandler;

        // Get the categories in the current world
        CollectPlacableTypes();

        // Create the sale tags tracker
        saleTags = new SaleTags();
    }

    /// <summary>
    /// Returns early while a blade is held; otherwise Populate would move the held blade back to
    /// the pool during the drag. The chosen type is saved as last viewed, so the next Init opens on
    /// it.
    /// </summary>
    public void CategoryTab_CategorySelected( Game.Shared.EntityType entityType )
    {
        if ( grabbedEntry )
        {
            return;
        }

        GameServerState.Instance.getPlayerOptions().SetLastViewedEntityType( entityType );

        List<EntityStatic> entities = GameServerState.Instance.getStaticData().itemsOfType( entityType );

        activeCategory = entityType;

        Init( EntryType.GameEntity, entities );
    }

    /// <summary>
    /// Any view mode change closes this menu, whatever the flag says.
    /// </summary>
    private void UIManager_ViewModeStatusChanged( bool enabled )
    {
        UIManager.Instance.PopSpecificMenu( gameObject );
    }

    /// <summary>
    /// Reopens the last viewed category if the island allows it, else the first allowed one. If the
    /// island allows no category, nothing is populated, no tab starts active and no store event is
    /// tracked. A tab starts active only when it is enabled and matches activeCategory.
    /// </summary>
    public override void Init()
    {
        AnchorToEdges();

        if ( placableTypes.Count > 0 )
        {
            EntityType categoryToSelect = GameServerState.Instance.getPlayerOptions().LastViewedEntityType;

            activeCategory = categoryToSelect;

            // If the last viewed entity types is unlocked and placable in the current world, go to it
            if ( placableTypes.Contains( categoryToSelect ) )
            {
                CategoryTab_CategorySelected( categoryToSelect );
            }

            // Otherwise, just select the first entity type
            else
            {
                CategoryTab_CategorySelected( placableTypes[0] );
            }

            // Animate the buttons in
            monsterTab.ToggleComponent.startsActive = monsterTab.IsEnabled && activeCategory == monsterTab.entityType;
            structureTab.ToggleComponent.startsActive = structureTab.IsEnabled && activeCategory == structureTab.entityType;
            decorationTab.ToggleComponent.startsActive = decorationTab.IsEnabled && activeCategory == decorationTab.entityType;

            // Tapjoy: Track open_store event
            SOLVEDEXTapjoyEvents.TrackEvent( "open_store", "shop" );
        }
    }

    /// <summary>
    /// Init reads the last viewed type, so storing it first makes Init open this category if it is
    /// allowed.
    /// </summary>
    public void InitToType( Game.Shared.EntityType type )
    {
        GameServerState.Instance.getPlayerOptions().SetLastViewedEntityType( type );
        Init();
    }

    /// <summary>
    /// The sort lambda reads the current island ID each time it compares two blades. Entities are
    /// filtered for store visibility and island restriction. Any running Populate is stopped before
    /// a new one starts, so two coroutines never fill the table at once.
    /// </summary>
    public void Init( EntryType type, List<EntityStatic> staticEntities )
    {
        // Pawn off a custom sort function.
        table.onCustomSort = (a, b) => StoreSort( a, b, GameStateManager.Instance.GetCurrentIslandId() );

        // Exclude entities not available in the store.
        staticEntities = GameStaticState.filterStoreVisible( staticEntities, true );

        if ( populateCo != null )
        {
            // Stop the Populate coroutine if its running.
            StopCoroutine( populateCo );
            populateCo = null;
        }

        staticEntities = filterIslandResticted( staticEntities );

        // Fire away!
        populateCo = StartCoroutine( Populate( type, staticEntities ) );
    }

    /// <summary>
    /// Keeps entities with no island restriction, and restricted ones whose list holds the current
    /// island's database ID; the result is a new list, in the same order.
    /// </summary>
    private List<EntityStatic> filterIslandResticted( List<EntityStatic> staticEntities )
    {
        List<EntityStatic> ret = new List<EntityStatic>();

        for ( int i = 0; i < staticEntities.Count; i++ )
        {
            if ( !staticEntities[ i ].getIslandRestricted() || staticEntities[ i ].getRestrictedToIslands().Contains( GameStateManager.Instance.GetCurrentIsland().getDatabaseID() ) )
            {
                ret.Add( staticEntities[ i ] );
            }
        }

        return ret;
    }

    /// <summary>
    /// Each tab is enabled only if the current island's placable types include its category.
    /// </summary>
    private void CollectPlacableTypes()
    {
        IslandStatic island = GameServerState.Instance.getStaticData().island( GameStateManager.Instance.GetCurrentIsland().getDatabaseID() );
        placableTypes = island.placableTypes;

        SetTabEnabled( monsterTab, placableTypes.Contains( EntityType.MONSTER ) );
        SetTabEnabled( structureTab, placableTypes.Contains( EntityType.STRUCTURE ) );
        SetTabEnabled( decorationTab, placableTypes.Contains( EntityType.DECORATION ) );
    }

    private void SetTabEnabled( CategoryTab tabRoot, bool enabled )
    {
        tabRoot.SetEnabled( enabled );
    }

    /// <summary>
    /// Handle of the running Populate, or null when idle; Populate clears it when it ends, and Init
    /// uses it to stop a run in progress.
    /// </summary>
    Coroutine populateCo;
    /// <summary>
    /// Empties the table, then adds one pooled blade per entity that is visible, valid for the
    /// island and not locked. It repositions the table and either drops the blades in one after
    /// another or leaves them hidden for FocusAsync.
    /// </summary>
    IEnumerator Populate( EntryType type, List<EntityStatic> staticEntities )
    {
        scrollView.ResetPosition();

        loadingSpinner.SetActive( true );
        loadingSpinner.GetComponent<TweenRotation>().PlayForward();

        // DismissEntry moves each child into the pool, so the child count falls by one each pass
        // and the loop ends.
        while ( table.transform.childCount > 0 )
        {
            DismissEntry( table.transform.GetChild( 0 ).gameObject );
        }

        GameObject page = null;

        int yPadding = 0;

        switch ( type )
        {
        case EntryType.GameEntity:
            {
                page = gameEntityBladePrefab;
                yPadding = GAMEENTITY_Y_PADDING;
                break;
            }

        case EntryType.Recipe:
            {
                page = recipeBladePrefab;
                yPadding = RECIPE_Y_PADDING;
                break;
            }

        case EntryType.Inventory:
            {
                page = inventoryBladePrefab;
                yPadding = INVENTORY_Y_PADDING;
                break;
            }
        }

        table.padding.y = yPadding;

        // Moves the content panel's x to half the root UI panel's width, keeping its y and z.
        contentPanel.transform.localPosition = new Vector3( UIManager.Instance.GetComponent<UIPanel>().width / 2, contentPanel.transform.localPosition.y, contentPanel.transform.localPosition.z );

        GameObject focusEntry = null;
        EntityStatic focussedEntity = null;

        if ( page != null )
        {
            System.DateTime lastFrame = System.DateTime.Now;

            for ( int i = 0; i < staticEntities.Count; i++ )
            {
                EntityStatic staticEntity = staticEntities[ i ];

                if ( staticEntity.getStoreVisible() )
                {
                    if ( ( staticEntity as MonsterStatic ) == null || ( staticEntity as MonsterStatic ).isValidIsland( GameStateManager.Instance.GetCurrentIsland().getDatabaseID() ) )
                    {
                        Command.GameEntityBuy command = BladeEntryGameEntity.GenerateCommand( staticEntity, GameStateManager.Instance.GetCurrentIsland().getDatabaseID() );

                        // Entities whose generated offer is locked get no blade; when no command
                        // is generated, the entity is kept.
                        if ( command != null && staticEntity.getIsLocked( command.offer ) )
                        {
                            continue;
                        }

                        GameObject entry = RetrieveEntry();
                        entry.transform.parent = table.gameObject.transform;
                        entry.name = staticEntity.name;

                        // Initialize the entry
                        var entryScript = entry.GetComponent<BladeEntryGameEntity>();
                        entryScript.Init( this, staticEntity );
                        // Blades stay hidden until the drop-in animation below, or FocusAsync,
                        // shows them.
                        entryScript.animationRoot.SetActive( false );
                        entryScript.EntryGrabbed += BladeEntryScript_EntryGrabbed;
                        entryScript.EntryDropped += BladeEntryScript_EntryDropped;
                        var draggable = entryScript.objectSprite.GetComponent<DraggableToGrid>();
                        draggable.reparentTarget = reparentTarget;
                        draggable.DraggedToGrid += draggableToGrid_DraggedToGrid;

                        // Only the first match is taken, and clearing focusEntity stops later
                        // populates from focusing again.
                        if ( focusEntry == null && focusEntity != null && staticEntity.getDatabaseID() == focusEntity.getDatabaseID() )
                        {
                            focusEntry = entry;
                            focussedEntity = focusEntity;
                            focusEntity = null;
                        }
                    }
                }

                // Yields a frame once 16 ms of wall-clock time have passed since the last yield,
                // so a long list is spread over several frames.
                if ( ( System.DateTime.Now - lastFrame ).TotalMilliseconds >= 16d )
                {
                    yield return null;
                    lastFrame = System.DateTime.Now;
                }
            }
        }

        table.Reposition();

        loadingSpinner.SetActive( false );

        List<Transform> tableElements = table.GetChildList();

        int index = 0;

        // A focus skips the drop-in animation. Each blade starts one screen height below its slot,
        // with a delay of index × 0.1 s capped at 0.7 s; index 3 waits 0.3 s, and index 7 onward
        // all wait 0.7 s.
        if ( focusEntry == null )
        {
            foreach ( Transform child in tableElements )
            {
                GameObject entry = child.gameObject;
                BladeEntryScript entryScript = entry.GetComponent<BladeEntryScript>();

                entryScript.animationRoot.SetActive( true );

                var animRootTween = entryScript.animationRoot.GetComponent<TweenPosition>();

                animRootTween.delay = Mathf.Clamp( ( ( index ) * ENTRY_RELEASE_DELAY ), 0f, 0.7f );

                Vector3 targetPos = new Vector3( 0, -Screen.height, 0 );

                entryScript.animationRoot.transform.localPosition = targetPos;

                animRootTween.from = targetPos;
                animRootTween.to = Vector3.zero;
                animRootTween.ResetToBeginning();
                animRootTween.PlayForward();

                index++;
            }

            scrollView.ResetPosition();
        }



        // Event that the category was changed
        if ( CategoryChanged != null )
        {
            CategoryChanged();
        }

        yield return new WaitForSeconds( ENTRY_RELEASE_DELAY );

        if ( focusEntry != null )
        {
            // FocusAsync runs as its own coroutine with no stored handle, so a later Init does not
            // stop it.
            StartCoroutine( FocusAsync( focussedEntity, focusEntry ) );
        }

        populateCo = null;
    }

    /// <summary>
    /// Waits while TransitionKit is waiting for its delegate, then shows every blade at its resting
    /// spot. It scrolls to the focus blade, clamps the scroll, shakes the blade and opens its info
    /// screen.
    /// </summary>
    IEnumerator FocusAsync( EntityStatic focussedEntity, GameObject focusEntry )
    {
        while ( TransitionKit.instance.waitingForDelegate )
        {
            yield return null;
        }

        if ( focussedEntity != null )
        {
            // make sure all of the pop animations finish before starting the shake animation
            List<Transform> tableElements = table.GetChildList();
            foreach ( Transform child in tableElements )
            {
                GameObject entry = child.gameObject;
                BladeEntryScript entryScript = entry.GetComponent<BladeEntryScript>();

                entryScript.animationRoot.SetActive( true );
                entryScript.animationRoot.transform.localPosition = Vector3.zero;
            }

            // center the scroll view over the focus entry
            scrollView.MoveRelative( new Vector3( 0, -focusEntry.transform.localPosition.y + table.transform.localPosition.y * 1.5f, 0 ) );
            scrollView.RestrictWithinBounds( true );

            yield return new WaitForSeconds( ENTRY_RELEASE_DELAY );

            // shake the focus entry
            focusEntry.transform.DOShakeScale( 0.75f, 0.25f, (int)RECIPE_Y_PADDING, 90f )
                .Play();

            yield return new WaitForSeconds( ENTRY_RELEASE_DELAY );

            ShowInfo( focussedEntity );

            focussedEntity = null;
        }
    }

    /// <summary>
    /// Removes every handler Awake added, so a closed menu no longer reacts to grid, camera, tab or
    /// view mode events.
    /// </summary>
    public override void Pop()
    {
        base.Pop();

        OnPopEvent();

        // Detach from the camera scroller
        grid.GridTouched -= PopMenuEventHandler;
        grid.GridObjectSelected -= PopMenuEventHandler;
        Camera.main.GetComponent<CameraScroller>().CameraTapped -= PopMenuEventHandler;

        // Dettach from the categories
        monsterTab.CategorySelected -= CategoryTab_CategorySelected;
        structureTab.CategorySelected -= CategoryTab_CategorySelected;
        decorationTab.CategorySelected -= CategoryTab_CategorySelected;

        UIManager.Instance.hud.ViewModeStatusChanged -= UIManager_ViewModeStatusChanged;

        TransitionComplete();
    }

    /// <summary>
    /// NGUI sends OnPress to this object's collider; releasing a press here closes the top menu.
    /// </summary>
    void OnPress( bool isDown )
    {
        if ( !isDown )
        {
            UIManager.Instance.PopMenu();
        }
    }

    /// <summary>
    /// The free currency tween plays in reverse only when the info screen was hidden, so calling
    /// again while it is open does not replay it; HideInfo mirrors this.
    /// </summary>
    public void ShowInfo( EntityStatic entityStatic )
    {
        if ( !bladeInfoScreen.gameObject.activeSelf )
            freeCurrencyTween.PlayReverse();

        bladeInfoScreen.gameObject.SetActive( true );
        bladeInfoScreen.Init( entityStatic );
    }

    public void HideInfo()
    {
        if ( bladeInfoScreen.gameObject.activeSelf )
        {
            bladeInfoScreen.Hide();
            freeCurrencyTween.PlayForward();
        }
    }

    //IAP stuff
    public void ShowCoinIAP()
    {
        GameServerState.SendMetricEvent( "menu_button", "source", "shop_show_coins" );

        UIManager.Instance.PopAll();

        GameObject topMenu = UIManager.Instance.TopMenu();

        if ( topMenu != null )
        {
            IAPMenuScript iapMenu = topMenu.GetComponent<IAPMenuScript>();

            if ( iapMenu != null )
            {
                iapMenu.DisplayIAPFor( GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins(), null, false );
                return;
            }
        }

        ShowIAPMenu( GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins() );
    }

    /// <summary>
    /// Same flow as ShowCoinIAP, but for diamonds.
    /// </summary>
    public void ShowDiamondIAP()
    {
        GameServerState.SendMetricEvent( "menu_button", "source", "shop_show_diamonds" );

        UIManager.Instance.PopAll();

        GameObject topMenu = UIManager.Instance.TopMenu();

        if ( topMenu != null )
        {
            IAPMenuScript iapMenu = topMenu.GetComponent<IAPMenuScript>();

            if ( iapMenu != null )
            {
                iapMenu.DisplayIAPFor( GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds(), null, false );
                return;
            }
        }

        ShowIAPMenu( GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds() );
    }

    /// <summary>
    /// Pushes the currency menu by name, then runs Init before DisplayIAPFor.
    /// </summary>
    void ShowIAPMenu( EntityStatic entityStatic )
    {
        GameObject iapMenuObject = UIManager.Instance.PushMenu( "menu_currency" );
        IAPMenuScript menuScript = iapMenuObject.GetComponent<IAPMenuScript>();
        menuScript.Init();
        menuScript.DisplayIAPFor( entityStatic, null, false );
    }

    void ItemGrabbed()
    {
        HideInfo();
    }

    /// <summary>
    /// Back closes the menu the same way a tap outside does.
    /// </summary>
    public override void AndroidBackPressed()
    {
        base.AndroidBackPressed();

        PopMenuEventHandler();
    }

    /// <summary>
    /// Turns the context bar back on if it is still disabled, since Awake disabled it.
    /// </summary>
    void PopMenuEventHandler()
    {
        UIManager.Instance.PopMenu();

        if ( UIManager.Instance.hud.contextbar_.IsDisabled() )
        {
            UIManager.Instance.hud.contextbar_.Enable();
        }
    }

    /// <summary>
    /// Packs a sort key into one int so that a lower value sorts earlier. Bit 30 marks an entity
    /// above the player's level, with that level from bit 23. Monster gene count sits from bit 19,
    /// the smallest gene index from bit 15, a diamond cost sets bit 14, and the level sits from bit
    /// 7. Island −1 means the core island's cost.
    /// </summary>
    public static int GenerateSortValue( EntityStatic entityStatic, int islandId )
    {
        InventoryEntity cost = entityStatic.getCost( islandId == -1 ? GameServerState.coreIsland().getDatabaseID() : islandId )[ 0 ];
        int playerLevel = GameServerState.Instance.getPlayerLevel();

        int val = 0;

        // A level 12 entity for a level 10 player gets 2^30 + 12·2^23 + 12·2^7 = 1174406656, so it
        // sorts after every entity the player can already use.
        if ( entityStatic.getLevel() > playerLevel )
        {
            val |= 1 << 30;
            val |= entityStatic.getLevel() << 23;
        }

        MonsterStatic monsterStatic = entityStatic as MonsterStatic;
        if ( monsterStatic != null )
        {
            val |= monsterStatic.getGenes().Count << 19;

            // Despite its name, maxIndex ends up holding the smallest gene index.
            int maxIndex = int.MaxValue;
            for ( int i = 0; i < monsterStatic.getGenes().Count; i++ )
            {
                int currIndex = GameServerState.Instance.getStaticData().geneIndex( monsterStatic.getGenes()[ i ] );
                if ( currIndex < maxIndex )
                {
                    maxIndex = currIndex;
                }
            }

            val |= maxIndex << 15;
        }

        // Only the first cost entry counts; a level 5 item that costs coins scores 640, and the
        // same item costing diamonds scores 640 + 16384 = 17024.
        if ( cost.getStaticData().getDatabaseID() == GameServerState.DiamondsID() )
        {
            val |= 1 << 14;
        }

        val |= entityStatic.getLevel() << 7;

        return val;
    }

    static int GenerateSortValue( Transform t, int islandId )
    {
        EntityStatic entityStatic = t.GetComponent<BladeEntryGameEntity>().EntityStatic;
        return GenerateSortValue( entityStatic, islandId );
    }

    /// <summary>
    /// The difference of the two keys: a negative result puts a before b.
    /// </summary>
    public static int StoreSort( Transform a, Transform b, int islandId )
    {
        return GenerateSortValue( a, islandId ) - GenerateSortValue( b, islandId );
    }

    void BladeEntryScript_EntryGrabbed( BladeEntryScript entry )
    {
        grabbedEntry = entry;
    }

    /// <summary>
    /// Sends the dragged sprite back to its spot in the blade and lets category switches through
    /// again.
    /// </summary>
    void BladeEntryScript_EntryDropped( BladeEntryScript entry )
    {
        ( entry as BladeEntryGameEntity ).objectSprite.GetComponent<DraggableUIElement>().ReturnToOrigin();
        grabbedEntry = null;
    }

    /// <summary>
    /// Skips subscribing when the main camera has no CameraScroller; the unsubscribe below makes
    /// the same check.
    /// </summary>
    protected override void SubscribeToCameraScrollerDelegates()
    {
        CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
        if ( cameraScroller != null )
        {
            cameraScroller.CameraTapped += cameraScroller_TouchPassed;
            cameraScroller.grid.GridObjectSelected += cameraScroller_TouchPassed;
        }
    }

    protected override void UnsubscribeFromCameraScrollerDelegates()
    {
        CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
        if ( cameraScroller != null )
        {
            cameraScroller.CameraTapped -= cameraScroller_TouchPassed;
            cameraScroller.grid.GridObjectSelected -= cameraScroller_TouchPassed;
        }
    }

    /// <summary>
    /// Reuses the pool's first child if there is one. Only newly made blades register their sale
    /// tag, so each tag is tracked once; the caller moves the blade into the table, which empties
    /// the pool slot.
    /// </summary>
    private GameObject RetrieveEntry()
    {
        GameObject entry = null;

        // Is there an entry in the pool?
        if ( entityPool.transform.childCount > 0 )
        {
            entry = entityPool.transform.GetChild( 0 ).gameObject;
        }

        // Otherwise, create a new entry
        else
        {
            entry = NGUITools.AddChild( entityPool, gameEntityBladePrefab );

            // Track the sale tag
            saleTags.Add( entry.GetComponent<BladeEntryGameEntity>().saleTag );
        }

        return entry;
    }

    /// <summary>
    /// Removes the handlers Populate added, so a recycled blade does not build up duplicate
    /// handlers. Moving it into the pool is what lets Populate's clearing loop end.
    /// </summary>
    private void DismissEntry( GameObject entry )
    {
        // Clean up the entry
        var entryScript = entry.GetComponent<BladeEntryGameEntity>();
        entryScript.Clean();
        entryScript.SetLocked( false );
        entryScript.EntryGrabbed -= BladeEntryScript_EntryGrabbed;
        entryScript.EntryDropped -= BladeEntryScript_EntryDropped;

        // Put the entry in the pool for later recycling
        entry.transform.parent = entityPool.transform;

        entryScript.OnDismissed();
        DraggableToGrid draggableToGrid = entryScript.objectSprite.GetComponent<DraggableToGrid>();
        draggableToGrid.DraggedToGrid -= draggableToGrid_DraggedToGrid;
    }

    /// <summary>
    /// Wires the grid's purchase handler to the next placement submission, turns the context bar
    /// back on and closes the store.
    /// </summary>
    void draggableToGrid_DraggedToGrid( EntityStatic entityStatic, Grid grid, WorldEntity worldEntity )
    {
        grid.ObjectPlacementSubmission += grid.PurchaseNewEntity;
        UIManager.Instance.hud.contextbar_.Enable();
        UIManager.Instance.PopMenu();
    }

    /// <summary>
    /// Ticks sale tags on active blades the first time, and then only when the server time elapsed
    /// since the last tick is over 500; tags on inactive blades are skipped but keep their place in
    /// the list.
    /// </summary>
    void Update()
    {
        if ( !saleTags.LastUpdated.isValid() || saleTags.LastUpdated.elapsedTime( GameServerState.Instance.getTime() ) > 500 )
        {
            List<GameEntitySaleTag> tags = saleTags.Tags;
            for ( int i = 0; i < tags.Count; i++ )
            {
                var tag = tags[ i ];
                if ( tag.gameObject.activeSelf )
                {
                    tag.Tick();
                }
            }
            saleTags.LastUpdated = GameServerState.Instance.getTime();
        }
    }

    /// <summary>
    /// Runs the shared resource cleanup when the menu object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        ResourceCleanup.Instance.cleanup();
    }
}
