/*
 * Unity view component for a structure on the game grid, driven by the server's crafting queue. It
 * picks an active, idle or locked animation from crafting state and player level, and loads it
 * asynchronously through a request manager. Once the animation is loaded and the entity sits on
 * the grid, Tick runs a one-time setup. That setup spawns one result-slot object per
 * controlpoint_itemspawn_N node and keeps three parallel per-slot lists. Each later tick feeds
 * server crafting progress into the progress bar, the slot contents and the animation choice.
 * Tapping validates a collect command and then branches on the reward type to execute it, open a
 * menu or start placing a new entity.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityCommon.Anim2D;
using Sirenix.OdinInspector;


/// <summary>
/// Base view for structures; subclasses override StructType, ListeningForDrop, IsComplete,
/// IsUpgrading, GetUpgradeStat and the virtual crafting hooks.
/// </summary>
public class UIStructure : UIGameEntity
{
    protected int structureId;
    protected long dateCreated;
    protected long dateCompleted;

    protected long constructionStartTime;
    protected long constructionEndTime;

    /// <summary>
    /// One entry per spawned slot object, in creation order. Index i lines up with
    /// ResultSlotsNodeIndex and ResultSlotsNodeID, so all three lists must grow together.
    /// </summary>
    protected List<ItemResultSlot> resultSlots;
    /// <summary>
    /// Suffix N of the controlpoint_itemspawn_N node each slot sits on, or -1 when no free node was
    /// found.
    /// </summary>
    protected List<int> ResultSlotsNodeIndex = new List<int>();
    /// <summary>
    /// Node ID resolved from that name in the current anim data. A value of -1 means the slot is
    /// neither positioned nor scaled to a node. It is resolved again on every anim change.
    /// </summary>
    protected List<int> ResultSlotsNodeID = new List<int>();

    /// <summary>
    /// Set by PushCraftMenu and reported through ListeningForDrop.
    /// </summary>
    protected bool listeningForDrop = false;

    /// <summary>
    /// Guards the slot setup in Tick so slots are created once per instance.
    /// </summary>
    protected bool spriteAnchorsLoaded = false;

    /// <summary>
    /// Per-level animation sets. UpdateActiveAnimation picks a set by crafting state and player
    /// level, then the clip for the instance level through GetAnimation.
    /// </summary>
    [ShowInInspector, AssetsOnly]
    public LevelAnimation idleAnim;

    [ShowInInspector, AssetsOnly]
    public LevelAnimation activeAnim;

    [ShowInInspector, AssetsOnly]
    public LevelAnimation lockedAnim;


    /// <summary>
    /// GUID of the most recently requested anim. SetAnimation skips a request that matches it, so
    /// repeated calls during a pending load start nothing new. It is not cleared when the load
    /// completes.
    /// </summary>
    string loadingAnimDataGuid = null;
    /// <summary>
    /// GUID of the anim actually applied to the renderer; it is set only inside the load callback.
    /// </summary>
    string animDataGuid = null;

    /// <summary>
    /// Localization key whose text CreateUpgradeDescription fills in.
    /// </summary>
    [SerializeField]
    [DataBindingName]
    [ShowInInspector]
    [Sirenix.OdinInspector.LabelText("Upgrade Ref ID")]
    [Localization.QUANEROKey(typeof(string))]
    public string upgradeRefId = null;

    /// <summary>
    /// Spawned by OnUpgrade as a child of the structure at notificationOffset.
    /// </summary>
    [ShowInInspector]
    public GameObject upgradeParticlesPrefab = null;
    [ShowInInspector]
    public AudioClip upgradeComplete = null;
    bool playedCompleteSound = false;

    //client side tick* variables for smooth idle/locked to active transition
    float lastTime = 0;
    /// <summary>
    /// Accumulates fixed-time seconds across ticks and is never reset here.
    /// </summary>
    float tickTime = 0;

    /// <summary>
    /// Kinds reported through StructType; the base class reports Generic.
    /// </summary>
    public enum StructureType
    {
        Generic,
        Constructor,
        Decoration,
        CaveOfWonder,
        Whirlpool,
        Castle,
        Breeding,
        Hatchery,
        BulletinBoard,
        Market,
        Airship,
        Teleporter,
        Vault,
        Volcano,
        Obstacle,
        HiddenObjSpawner,
		Piggybank,
    }

    public override Game.Shared.EntityType Type
    {
        get { return Game.Shared.EntityType.STRUCTURE; }
    }

    public virtual StructureType StructType
    {
        get { return StructureType.Generic; }
    }

    /// <summary>
    /// Virtual so subclasses can decide when they accept drops; the base returns the flag set by
    /// PushCraftMenu.
    /// </summary>
    public virtual bool ListeningForDrop
    {
        get { return listeningForDrop; }
    }

    public int StructureId
    {
        get { return structureId; }
    }

    public string AnimDataGUID
    {
        get { return animDataGuid; }
    }

    /// <summary>
    /// True while the request manager has a load in flight, including loads started by
    /// SetAnimation.
    /// </summary>
    public bool AnimationLoading
    {
        get { return requestManager.IsLoading; }
    }

    /// <summary>
    /// The animation choice depends on the instance's crafting queue and level, so assigning a new
    /// instance re-picks the animation at once.
    /// </summary>
    public override Game.WorldEntity InstanceItem
    {
        get
        {
            return base.InstanceItem;
        }
        set
        {
            base.InstanceItem = value;

            UpdateActiveAnimation(null);
        }
    }

    /// <summary>
    /// Runs the async anim-data loads for SetAnimation; its callback can arrive after this object
    /// has been destroyed.
    /// </summary>
    DLC.GlobalLookupManager.ObjLoadRequestManager<AnimData2D> requestManager = new DLC.GlobalLookupManager.ObjLoadRequestManager<AnimData2D>();

    /// <summary>
    /// Creates the slot list before any Tick or setup step adds to it.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        resultSlots = new List<ItemResultSlot>();
    }

    /// <summary>
    /// Removes the anim-change handler added in Tick so the renderer keeps no reference to this
    /// destroyed component.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (GetAnimRenderer())
        {
            GetAnimRenderer().OnAfterAnimChange -= UIStructure_OnAnimChange;
        }
    }

    /// <summary>
    /// A new anim can number its nodes differently, so each slot's node ID is looked up again by
    /// name from its stored suffix. For example, a slot with suffix 2 gets the ID of
    /// controlpoint_itemspawn_2 in the new data, or -1 if that anim lacks the node. A null new anim
    /// keeps the old IDs.
    /// </summary>
    void UIStructure_OnAnimChange(AnimRenderer2D anim, AnimData2D oldanimdata, AnimData2D newanimdata)
    {
        if (newanimdata == null)
        {
            return;
        }

        for (int i = 0; i < ResultSlotsNodeIndex.Count; i++)
        {
            ResultSlotsNodeID[i] = GetAnimRenderer().AnimController.FindNodeIDByName("controlpoint_itemspawn_" + ResultSlotsNodeIndex[i]);
        }
    }

    /// <summary>
    /// Starts an async load unless animRef is null, already applied or already being requested. On
    /// arrival the renderer's data is swapped only if it differs from what is shown. The callback
    /// runs in both cases, as long as the object and renderer still exist. The callback never runs
    /// when the request is skipped.
    /// </summary>
    protected virtual void SetAnimation( AnimData2DRef animRef, System.Action callback = null )
    {
        if ( animRef == null || ( AnimDataGUID != null && AnimDataGUID == animRef.guid || (loadingAnimDataGuid != null && animRef.guid == loadingAnimDataGuid) ) )
            return;

        loadingAnimDataGuid = animRef.guid;

        requestManager.startRequest(
            this,
            animRef,
            ( loadedRef, animData )=>
            {
                //whoa, callback now came in and the structure was destroyed
                if ( this == null || GetAnimRenderer() == null )
                    return;

                if ( animData != GetAnimRenderer().AnimData )
                {
                    var oldData = GetAnimRenderer().AnimData;
                    GetAnimRenderer().SetAnimData( animData, -999999, null, null );
                    animDataGuid = loadedRef.guid;    //we don't want to start applying mod changes until the anim has loaded. Mods are applied based upon the animDataGuid
                }

                if ( callback != null )
                {
                    callback();
                }
            } );
    }

    
    /// <summary>
    /// Setup waits until the anims are loaded and the entity is on the grid, because slots need
    /// anim node IDs and the renderer's sorting order.
    /// </summary>
    public override void Tick()
    {
        if ( AnimationsLoaded && InitializedOnGrid && !spriteAnchorsLoaded )
        {
            // Removing before adding keeps a single subscription even if this block runs again.
            GetAnimRenderer().OnAfterAnimChange -= UIStructure_OnAnimChange;
            GetAnimRenderer().OnAfterAnimChange += UIStructure_OnAnimChange;

            InitEntitySpriteAnchors();

            spriteAnchorsLoaded = true;

            // With slots in place, the slots are moved onto their nodes, filled from the server
            // queue and given their intro tweens, and then the progress bar is synced.
            UpdateResultSlotPosition();
            UpdateResultSlotContent();
            UpdateResultSlotTweens();
            Game.CraftingProgress crafting;
            bool hasQueue = Game.GameServerState.Instance.craftingProgress( InstanceItem, out crafting );
            UpdateCraftingProgress( hasQueue, crafting );
        }

        // Per-tick progress refresh for plain structures while anything is queued; obstacles are
        // left out.
        if(InstanceItem != null && InstanceItem.getObjectType() == Game.Shared.EntityType.STRUCTURE && !(this is UIObstacle))
        {
            Game.CraftingProgress progress;
            bool hasCraft = Game.GameServerState.Instance.craftingProgress(InstanceItem, out progress);
            if(hasCraft && progress.queued > 0)
            {
                UpdateCraftingProgress(hasCraft, progress);
            }
        }

        //can't just use tickCount because physics resets the fixed time, must track time on client to interpolate between this and next physics frame
        if(lastTime == 0) { lastTime = Time.fixedTime; }
        // Seeding lastTime on the first tick makes the first delta zero. For example, fixedTime
        // 3.0 followed by 3.02 adds 0.02 to tickTime.
        tickTime += Time.fixedTime - lastTime;
        lastTime = Time.fixedTime;

        base.Tick();
    }

    /// <summary>
    /// Plays the intro tween for each filled slot marked Dirty and resets the tween on each empty
    /// slot. Without reset, a tween that is already enabled is left alone.
    /// </summary>
    protected void UpdateResultSlotTweens( bool reset = false )
    {
        if ( GetAnimRenderer() == null || GetAnimRenderer().AnimController == null )
            return;

        int iSlot = 0;
        for ( int i = 0; i < resultSlots.Count; ++i )
        {
            if ( resultSlots[ i ].Entity != null )
            {
                if ( !resultSlots[ i ].Dirty )
                    continue;                

                var tween = resultSlots[ i ].introTween;
                if ( tween )
                {
                    if ( !tween.enabled || reset )
                    {
                        if ( ResultSlotsNodeID[ i ] != -1 )
                        {
                            int nodeID = ResultSlotsNodeID[ i ];
                            if ( nodeID != -1 )
                            {
                                // The tween grows the slot to its node's scale in the current
                                // anim; when the node is missing the previous target stays.
                                tween.to = GetAnimRenderer().GetNodeLocalScale( nodeID );
                            }
                        }

                        // iSlot counts only the tweens actually started, so dirty filled slots 0
                        // and 3 get delays of 0 and 0.1 seconds.
                        tween.delay = 0.1f * iSlot++;
                        tween.enabled = true;
                        tween.PlayForward();
                    }
                }
            }
            else
            {
                resultSlots[ i ].ResetTween();
            }
        }
    }

    /// <summary>
    /// Returns the first slot at or after startIndex whose Full state equals full. It returns null
    /// when none matches, including when startIndex is past the end.
    /// </summary>
    protected static ItemResultSlot GetNextSlot( List<ItemResultSlot> slots, bool full, int startIndex )
    {
        for ( int i = startIndex; i < slots.Count; ++i )
        {
            if ( slots[i].Full == full )
            {
                return slots[ i ];
            }
        }

        return null;
    }

    /// <summary>
    /// The full and empty counts together always add up to slots.Count.
    /// </summary>
    protected static int CountSlots( List<ItemResultSlot> slots, bool full )
    {
        int count = 0;

        for ( int i = 0; i < slots.Count; ++i )
        {
            if ( slots[i].Full == full )
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// Brings the slots in line with the server's count of completed crafts: it fills new ones,
    /// clears surplus ones, or refreshes all when the counts already match. Completed items follow
    /// queue order, so completed item k is queuedItems[k]. The method also switches animation once
    /// every queued craft is done.
    /// </summary>
    protected virtual void UpdateResultSlotContent()
    {
        Game.CraftingProgress crafting;
        bool hasQueue = Game.GameServerState.Instance.craftingProgress( InstanceItem, out crafting );
        bool completedSlots = false;

        var fullSlots = CountSlots( resultSlots, true );
        var emptySlots = CountSlots( resultSlots, false );

        if ( hasQueue )
        {
            // More crafts are done than slots shown. For example, 3 complete and 1 full slot gives
            // two passes, for queue items 1 and 2.
            if ( crafting.complete > fullSlots )
            {
                for ( int i = 0; i < ( crafting.complete - fullSlots); ++i )
                {
                    var idx = fullSlots + i;
                    var recipe = Game.GameServerState.Instance.getStaticData().recipe( crafting.queuedItems[ idx ] );

                    // A recipe without rewards ends this pass, so later completed items are not
                    // placed now.
                    if ( recipe.getRewards().Count == 0 )
                        break;                    

                    var entity = recipe.getRewards()[ 0 ].getStaticData();

                    // The event fires for each newly completed item before the free-slot check, so
                    // listeners hear of it even when no slot can show it.
                    TriggerOnCraftingComplete( this, entity );

                    if ( emptySlots == 0 )
                        break;

                    completedSlots = true;

                    // The empty-slot search starts at the item's queue index idx rather than at
                    // zero.
                    var slot = GetNextSlot( resultSlots, false, idx );
                    if ( slot != null )
                    {
                        slot.SetEntity( entity );

                        if ( !slot.EffectsPlaying )
                        {
                            // Pulses within one pass start 0.25 seconds apart.
                            slot.Pulse( 0.25f * i );
                        }
                        --emptySlots;
                    }
                }
            }
            else if ( fullSlots > crafting.complete )
            {
                // Fewer crafts are done than slots shown, as after a collect. One full slot is
                // cleared per surplus item, each found by searching from index i.
                for ( int i = 0; i < (fullSlots - crafting.complete); ++i )
                {
                    var slot = GetNextSlot( resultSlots, true, i );

                    if ( slot == null )
                        break;

                    slot.Clear();
                }
            }
            else
            {
                // The counts match, so completed rewards are set again on full slots in order.
                // dummy keeps the index of the last slot set and is added to the next search
                // start.
                int dummy = 0;
                for ( int i = 0; i < crafting.complete; ++i )
                {
                    var recipe = Game.GameServerState.Instance.getStaticData().recipe( crafting.queuedItems[ i ] );
                    if ( recipe.getRewards().Count > 0 )
                    {
                        var slot = GetNextSlot( resultSlots, true, i + dummy );
                        if ( slot == null )
                            break;

                        slot.SetEntity( recipe.getRewards()[ 0 ].getStaticData() );

                        if ( !slot.EffectsPlaying )
                        {
                            slot.Pulse( 0.25f * i );
                        }

                        dummy = resultSlots.IndexOf( slot );
                    }
                }
            }
        }

        // Only when a new item was placed: play the completion sound, move the slots again and
        // restart all their tweens.
        if ( completedSlots )
        {
            PlayCompletedSound();

            UpdateResultSlotPosition();
            UpdateResultSlotTweens( true );
        }

        // An empty queue also counts as all done (0 of 0). AnimationUpdated runs only if this
        // leads to a new anim load.
        if ( hasQueue && crafting.queued == crafting.complete )
        {
            UpdateActiveAnimation( new System.Action( AnimationUpdated ) );
        }
    }

    /// <summary>
    /// Runs after a requested anim has loaded. It re-sorts, re-tweens and repositions the slots,
    /// then clears every Dirty flag so UpdateResultSlotTweens skips them until they are marked
    /// again.
    /// </summary>
    void AnimationUpdated()
    {
        // Update depth sorting
        UpdateAnimSortOrder();

        UpdateResultSlotTweens();
        UpdateResultSlotPosition();

        for ( int i = 0; i < resultSlots.Count; i++ )
        {
            resultSlots[ i ].Dirty = false;
        }
    }

    /// <summary>
    /// Result slots turn 180 degrees about Y together with the structure, so they mirror with it.
    /// </summary>
    public override void UpdateAnimFlip()
    {
        base.UpdateAnimFlip();

        // Update flip for result slots
        foreach ( var slot in resultSlots )
            slot.transform.localRotation = Quaternion.Euler( Flipped ? new Vector3( 0, 180, 0 ) : Vector3.zero );
    }

    public override void Init( Game.EntityStatic entityStatic )
    {
        base.Init( entityStatic );
    }

    /// <summary>
    /// Chooses the active set while crafts are pending (queued above complete) and the set has
    /// entries. Otherwise it chooses idle when the player's level reaches the structure's required
    /// level, and locked when it is below. For example, player level 4 with required level 5 and
    /// nothing queued gives locked.
    /// </summary>
    public virtual void UpdateActiveAnimation( System.Action callback = null )
    {
        if ( GetAnimRenderer() == null )
            return;

        Game.CraftingProgress crafting;
        bool hasQueue = Game.GameServerState.Instance.craftingProgress( InstanceItem, out crafting );
        if ( activeAnim != null && activeAnim.animationLookup.Count > 0 && hasQueue && crafting.queued > 0 && crafting.queued > crafting.complete )// When crafting and !completed, play Active Anim
        {
            SetAnimation( activeAnim.GetAnimation( InstanceItem.getLevel() ), callback );
        }
        else if ( idleAnim != null && Game.GameServerState.Instance.getPlayerLevel() >= InstanceItem.getStaticData().getLevel() ) // else if unlock conditions met, play Idle Anim
        {
            SetAnimation( idleAnim.GetAnimation( InstanceItem.getLevel() ), callback );
    }
        else if ( lockedAnim != null && lockedAnim.animationLookup.Count > 0 && Game.GameServerState.Instance.getPlayerLevel() < InstanceItem.getStaticData().getLevel() ) // else if unlock conditions NOT met
        {
            SetAnimation( lockedAnim.GetAnimation( InstanceItem.getLevel() ), callback );
        }
    }

    /// <summary>
    /// Creates one slot per controlpoint_itemspawn_N node, counting from 0 up to the first missing
    /// N. Only the first anchor set with location ResultSlot is used, because of the break. Each
    /// slot starts at scale zero so its intro tween can grow it.
    /// </summary>
    protected virtual void InitEntitySpriteAnchors()
    {
        var anchors = GetComponent< EntitySpriteAnchors >();
        if ( anchors != null )
        {
            foreach ( var anchor in anchors.anchorSets )
            {
                if ( anchor.location == EntityAnchorSet.AnchorLocation.ResultSlot )
                {
                    for ( var i = 0; i < ComputeNumNodeIdForResultSlots(); ++i )
                    {
                        var newSlot = Instantiate( anchor.objectToCreate );
                        newSlot.transform.parent = this.transform;
                        newSlot.transform.position = this.transform.position;
                        newSlot.transform.localPosition = new Vector3( 0f, 0f, -0.1f );

                        var resultSlot = newSlot.GetComponent< ItemResultSlot >();
                        resultSlot.SortIndex = i;
                        // Each slot orders three above the previous one from the renderer's layer
                        // order; a base of 10 gives 10, 13 and 16.
                        resultSlot.OrderInLayer = GetAnimRenderer().SortingLayerOrder + ( i * 3 );
                        resultSlots.Add( resultSlot );
                        foreach ( var spritePicker in resultSlot.GetComponentsInChildren< SpritePicker >() )
                        {
                            spritePicker.targetEntity = this;
                            // Slot sprites are tied to this structure and share its renderer's
                            // pick id.
                            spritePicker.PickId = GetAnimRenderer().PickId;
                        }

                        newSlot.transform.localScale = new Vector3( 0, 0, 0 );

                        // Takes the lowest suffix not yet used by an earlier slot; with nodes 0 to
                        // 2, the slots get 0, 1 and 2.
                        ResultSlotsNodeIndex.Add( ComputeNextNodeIdForResultSlot() );
                        ResultSlotsNodeID.Add( GetAnimRenderer().AnimController.FindNodeIDByName( "controlpoint_itemspawn_" + ResultSlotsNodeIndex[ ResultSlotsNodeIndex.Count - 1 ] ) );
                    }
                    break;
                }
            }
        }

        // Fills the new slots at once from the crafting queue.
        UpdateResultSlotContent();
    }

    /// <summary>
    /// Defaults that subclasses override: complete and not upgrading.
    /// </summary>
    public virtual bool IsComplete()
    {
        return true;
    }

    public virtual bool IsUpgrading()
    {
        return false;
    }

    /// <summary>
    /// Tries the level-up recipe first, then the structure's UI order. Each candidate gets its best
    /// offer applied and is returned unless validation reports MAX_LEVEL, so other validation codes
    /// still return the command. Returns null when neither source applies or both report MAX_LEVEL.
    /// </summary>
    public Game.Shared.Command.ServerCommand UpgradeCommand()
    {
        var recipe = UpgradeRecipe();
        if ( recipe != null )
        {
            var command = Game.GameServerState.Instance.craftQueueAdd(InstanceItem, recipe );
            var offer = Game.GameServerState.Instance.findBestOffer( command, false );
            Game.GameServerState.Instance.applyOffer( command, offer );

            var err = Game.GameServerState.Instance.commandValidate( command );
            if ( err != Game.Shared.Command.ServerCommand.ValidationCode.MAX_LEVEL )
            {
                return command;
            }
        }

        var order = UpgradeOrder();
        if ( order != null )
        {
            var command = Game.GameServerState.Instance.orderComplete( InstanceItem );
            var offer = Game.GameServerState.Instance.findBestOffer( command, false );
            Game.GameServerState.Instance.applyOffer( command, offer );

            var err = Game.GameServerState.Instance.commandValidate( command );
            if ( err != Game.Shared.Command.ServerCommand.ValidationCode.MAX_LEVEL )
            {
                return command;
            }
        }

        return null;
    }

    /// <summary>
    /// Matches the recipe whose first reward is the player's structure-upgrade item with a count
    /// equal to the next level; at level 2 that is a count of 3. Returns null for non-structure
    /// statics or when no recipe matches.
    /// </summary>
    public Game.RecipeStatic UpgradeRecipe()
    {
        if ( EntityStatic is Game.StructureStatic )
        {
            var recipe = ( EntityStatic as Game.StructureStatic ).getRecipeBook();
            foreach ( var r in recipe.getRecipes() )
            {
                var tmp = r.Object;
                if ( tmp.getRewards().Count > 0 &&
                        tmp.getRewards()[ 0 ].getDatabaseID() == Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureUpgrade().getDatabaseID() &&
                        tmp.getRewards()[ 0 ].getCount() == InstanceItem.getLevel() + 1 )
                {
                    return tmp;
                }
            }
        }

        return null;
    }

    public Game.Quest UpgradeOrder()
    {
        return Game.GameServerState.Instance.getUIOrder( InstanceItem );
    }

    /// <summary>
    /// Replaces every {UPGRADABLE_STAT} in the localized text with GetUpgradeStat's value; the base
    /// stat is empty, so the placeholder is removed.
    /// </summary>
    public virtual string CreateUpgradeDescription()
    {
        string baseGoalDescription = string.Empty;

        baseGoalDescription = SOLVEDEXLocalization.Instance.getString( upgradeRefId );

        Regex reg = new Regex("{UPGRADABLE_STAT}");

        baseGoalDescription = reg.Replace(baseGoalDescription, this.GetUpgradeStat());

        return baseGoalDescription;
    }

    protected virtual string GetUpgradeStat()
    {
        string stat = string.Empty;
        return stat;
    }

    /// <summary>
    /// Scans suffixes upward from 0 and returns the first one whose node exists and is not already
    /// in ResultSlotsNodeIndex. It returns -1 as soon as a node is missing, so a gap in the
    /// numbering ends the scan.
    /// </summary>
    int ComputeNextNodeIdForResultSlot()
    {

        int numSlot = 0;
        int nodeId = -1;

        while ( true )
        {
            nodeId = GetAnimRenderer().AnimController.FindNodeIDByName( "controlpoint_itemspawn_" + numSlot );

            if ( nodeId == -1 )
            {
                return -1;
            }
            else
            {
                bool available = true;

                for ( int i = 0; i < ResultSlotsNodeIndex.Count; i++ )
                {
                    if ( ResultSlotsNodeIndex[ i ] == numSlot )
                    {
                        available = false;
                        break;
                    }
                }

                if ( available )
                {
                    return numSlot;
                }

            }
            numSlot++;
        }
    }

    /// <summary>
    /// Counts controlpoint_itemspawn_0, _1 and so on until the first missing node; nodes 0, 1 and 3
    /// count as 2.
    /// </summary>
    int ComputeNumNodeIdForResultSlots()
    {
        int numSlot = 0;
        int nodeId = -1;

        while ( true )
        {
            nodeId = GetAnimRenderer().AnimController.FindNodeIDByName( "controlpoint_itemspawn_" + numSlot );

            if ( nodeId == -1 )
            {
                break;
            }

            numSlot++;
        }

        return numSlot;
    }

    /// <summary>
    /// Puts each slot on its node, with a depth argument of +0.1 when flipped and -0.1 otherwise.
    /// Slots showing a sprite are lifted by half the sprite height times the node's y scale,
    /// divided by 50 and halved. For example, a height of 100 at scale 1 lifts the slot 0.5 units.
    /// </summary>
    protected void UpdateResultSlotPosition()
    {
        for ( int i = 0; i < resultSlots.Count; i++ )
        {
            if ( ResultSlotsNodeID[ i ] != -1 )
            {
                int nodeId = ResultSlotsNodeID[ i ];
                if ( nodeId != -1 )
                {
                    var sprite = resultSlots[ i ].Sprite;
                    if ( sprite.sprite != null )
                    {
                        resultSlots[ i ].transform.localPosition = GetAnimRenderer().GetNodeLocalPosition( nodeId, 0.1f * ( Flipped ? 1 : -1 ) )
                            + new Vector3( 0, ( sprite.sprite.rect.height / 2 * GetAnimRenderer().GetNodeLocalScale( nodeId ).y ) * ( 1f / 50f ) * 0.5f, 0 );
                    }
                    else
                    {
                        resultSlots[ i ].transform.localPosition = GetAnimRenderer().GetNodeLocalPosition( nodeId, 0.1f * ( Flipped ? 1 : -1 ) );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Overridable hooks; the base shows the gained items on the HUD, originating from this object.
    /// </summary>
    protected virtual void CollectCompletedItem( Game.InventoryEntity completedItem )
    {
        UIManager.Instance.hud.ItemGained( gameObject, completedItem );
    }

    protected virtual void CollectCompletedItems( IList<Game.InventoryEntity> completedItems )
    {
        UIManager.Instance.hud.ItemGained( gameObject, completedItems );
    }

    /// <summary>
    /// Raised through TriggerOnCraftingComplete and TriggerOnCraftCollect, which check for
    /// subscribers.
    /// </summary>
    public event OnCraftingCompleteDelegate OnCraftingComplete;
    public event OnCraftCollectDelegate OnCraftCollect;

    /// <summary>
    /// Calls the base Select, bypassing this class's collect logic, then opens the menu. If no menu
    /// came up, an attached focus component, if any, is asked to focus this structure.
    /// </summary>
    public void PushCraftMenu()
    {
        base.Select();

        listeningForDrop = true;
        DisplayMenu();

        if ( activeMenu == null )
        {
            // Try to focus on the structure anyway
            var focusEntity = GetComponent< UIFocusEntity >();
            if ( focusEntity != null )
            {
                focusEntity.Focus( this );
            }
        }
    }

    /// <summary>
    /// Validates a collect of the crafting queue. OK collects. Otherwise a player below the
    /// required level gets the unlock tooltip. Otherwise, with no menu open, the reason decides the
    /// response: the craft menu, the storage-full popup, or an error sound and notification.
    /// </summary>
    public override void Select()
    {
        this.Tick(); // used to try to fix issue where collecting the crafting structure produces an invalid code, resulting in an alert even though it should passively trigger the PushCraftmenu
        if ( !AllowTouch )
            return;

        var collectQueue = Game.GameServerState.Instance.craftQueueCollect( InstanceItem );
        // The offer is kept in a field so CollectRewards applies this same offer.
        craftQueueCollectOffer = Game.GameServerState.Instance.findBestOffer( collectQueue, false );
        Game.GameServerState.Instance.applyOffer( collectQueue, craftQueueCollectOffer );
        Game.Shared.Command.ServerCommand.ValidationCode reason = Game.GameServerState.Instance.commandValidate( collectQueue );

        if ( reason == Game.Shared.Command.ServerCommand.ValidationCode.OK )
        {
            CollectRewards();
        }
        else if ( Game.GameServerState.Instance.getPlayerLevel() < InstanceItem.getStaticData().getLevel() )
        {
            DisplayUnlockTooltip( ProgressBarRoot() );
        }
        else if ( activeMenu == null )
        {
            if ( reason == Game.Shared.Command.ServerCommand.ValidationCode.NO_ITEMS_FOUND ||
                     reason == Game.Shared.Command.ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE )
            {
                // Must display the Dialog Crafting Machine if there are no items awaiting collection
                PushCraftMenu();
            }
            else if ( reason == Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_INVENTORY_SPACE )
            {
                AudioManager.PlaySound( SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundStorageFull, AudioManager.SoundContext.ANY );

                // A dedicated key is used when the vault exists and is at its max level. Otherwise
                // the key comes from the reason name, giving ERROR_INSUFFICIENT_INVENTORY_SPACE.
                if ( this.Grid.Vault != null &&
                        ( this.Grid.Vault.InstanceItem as Game.Structure ).getLevel() == ( this.Grid.Vault.EntityStatic as Game.StructureStatic ).maxLevel )
                {
                    DisplayVaultFull( "ERROR_INSUFFICIENT_INVENTORY_VAULT_MAX_LEVEL" );
                }
                else
                {
                    DisplayVaultFull( "ERROR_" + reason.ToString() );
                }
            }
            else
            {
                AudioManager.PlaySound( SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY );
                UIManager.Instance.DisplayNotification( "ERROR_" + reason.ToString() );
            }
        }
    }

    /// <summary>
    /// Opens the no-space popup on the front popup root, targeting this structure, and passes text
    /// to its Init.
    /// </summary>
    protected void DisplayVaultFull( string text )
    {
        var okmenu = UIManager.Instance.PushMenu( "menu_popup_no_space", UIManager.Instance.frontPopupRoot );
        NotificationNoSpace popupMenu = okmenu.GetComponent< NotificationNoSpace >();
        popupMenu.target = this;
        popupMenu.Init( text );
    }

    /// <summary>
    /// Revalidates the collect with the stored offer, or a fresh best offer, then branches on the
    /// reward type of the first queued recipe. Generic or recipe rewards execute and show gains. A
    /// reward equal to this structure's own static executes directly. Decorations open a
    /// collect-or-place menu without executing. Other structures and monsters start placing a new
    /// entity. The stored offer is cleared on every path.
    /// </summary>
    protected override void CollectRewards()
    {
        var collectQueue = Game.GameServerState.Instance.craftQueueCollect( InstanceItem );
        if ( craftQueueCollectOffer != null )
        {
            Game.GameServerState.Instance.applyOffer( collectQueue, craftQueueCollectOffer );
        }
        else
        {
            var bestOffer = Game.GameServerState.Instance.findBestOffer( collectQueue, false );
            Game.GameServerState.Instance.applyOffer( collectQueue, bestOffer );
        }

        Game.Shared.Command.ServerCommand.ValidationCode reason = Game.GameServerState.Instance.commandValidate( collectQueue );

        if ( reason == Game.Shared.Command.ServerCommand.ValidationCode.OK )
        {
            GridObj.GridChunk.Owner.DeselectEntity();

            Game.CraftingProgress crafting;
            bool hasQueue = Game.GameServerState.Instance.craftingProgress( InstanceItem, out crafting );
            if ( hasQueue && crafting.complete > 0 )
            {
                // Only the first queued item is examined, and its type comes from its first
                // reward.
                var recipe = Game.GameServerState.Instance.getStaticData().recipe( crafting.queuedItems[ 0 ] );
                if ( recipe == null || recipe.getRewards().Count == 0 )
                {
                    Game.GameServerState.Instance.commandExecute( collectQueue );
                }
                else
                {
                    Game.EntityStatic rewardStatic = recipe.getRewards()[ 0 ].getStaticData();

                    // Generic rewards are commands executed server side
                    var type = rewardStatic.getType();
                    if ( type == Game.Shared.EntityType.GENERIC || type == Game.Shared.EntityType.RECIPE )
                    {
                        // The reward list is read before execution and handed to
                        // ReturnInventoryEntityList after the HUD, listeners and slot refresh have
                        // used it.
                        var rewards = Game.GameServerState.Instance.commandReward( collectQueue );

                        Game.GameServerState.Instance.commandExecute( collectQueue );

                        CollectCompletedItems( rewards );

                        TriggerOnCraftCollect( this, rewards );

                        UpdateResultSlotContent();

                        // Collecting the structure-upgrade item triggers the upgrade sound and
                        // particles.
                        if ( rewardStatic == Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureUpgrade() )
                        {
                            OnUpgrade();
                        }

                        Game.GameServerState.ReturnInventoryEntityList( rewards );
                    }
                    else if ( type == Game.Shared.EntityType.STRUCTURE && rewardStatic == EntityStatic )
                    {
                        Game.GameServerState.Instance.commandExecute( collectQueue );
                    }
                    else if ( type == Game.Shared.EntityType.DECORATION )
                    {
                        var popupMenu = UIManager.Instance.PushMenu( "menu_collect_decoration" );

                        var collectMenu = popupMenu.GetComponent< CollectDecorationMenu >();
                        collectMenu.ConfirmationSubmitted += CollectDecoration_ConfirmationSubmitted;
                    }
                    // Structure rewards initiate placement of the structure
                    else if( type == Game.Shared.EntityType.STRUCTURE || type == Game.Shared.EntityType.MONSTER )
                    {
                        // Creates the reward entity at this structure's grid cell, selects it and
                        // starts moving it. The placement-submission handler then reports the
                        // result.
                        StartCoroutine(grid.CreateEntityAtAsync(rewardStatic, GridObj.GridChunk, GridObj.GridX, GridObj.GridY, true, false, (entity) =>
                            {
                                grid.SelectedEntity = entity;
                                entity.StartMoving();
                                this.Grid.ObjectPlacementSubmission += Grid_ObjectPlacementSubmission;

                                entity.Show();
                            }));
                    }
                }
            }

            // Refreshes after any OK collect, including branches still waiting on a menu or a
            // placement.
            UpdateActiveContext();
            hasQueue = Game.GameServerState.Instance.craftingProgress( InstanceItem, out crafting );
            UpdateCraftingProgress( hasQueue, crafting );
            UpdateResultSlotContent();
        }

        craftQueueCollectOffer = null;
    }


    /// <summary>
    /// The bar value is elapsed seconds over required seconds for the current craft; 30 of 120
    /// gives 0.25. The bar is created when crafting starts and destroyed when the queue is empty or
    /// done, with slots and animation refreshed in each case.
    /// </summary>
    protected virtual void UpdateCraftingProgress( bool hasQueue, Game.CraftingProgress progress )
    {
        if ( !hasQueue )
            return;

        var current = progress.currentStart.elapsedSeconds( Game.GameServerState.Instance.getTime() );
        // Computed before the zero check below; with currentRequired 0 and nothing elapsed this is
        // NaN, which the later branch sets to 0.
        var value = (float)current / (float)progress.currentRequired;

        if ( progress.currentRequired != 0 && // Requirement to prevent division by zero
                progress.queued > 0 &&
                progress.queued > progress.complete &&
                progressBar == null )
        {
            progressBar = CreateProgressBar(new Vector2(progressBarOffset.x, progressBarOffset.y));
            progressBar.Value = 0;
            UpdateResultSlotContent();
            UpdateActiveAnimation();
        }
        else if ( progress.queued == 0 || progress.queued == progress.complete )
        {
            if ( progressBar != null )
            {
                DestroyProgressBar();
                UpdateResultSlotContent();
                UpdateResultSlotTweens();
                UpdateActiveAnimation();
            }
        }

        UpdateSpeedupButton( hasQueue, progress );

        if ( progressBar != null )
        {
            // A value below the bar's current one means progress restarted, so slots and animation
            // are refreshed.
            if ( progressBar.Value > value )
            {
                UpdateResultSlotContent();
                UpdateResultSlotTweens();
                UpdateActiveAnimation();
            }

            if ( float.IsNaN( value ) )
            {
                progressBar.Value = 0f;
                UpdateActiveAnimation();
            }
            else
            {
                progressBar.Value = value;
            }
        }

        UpdateActiveContext();
    }

    /// <summary>
    /// Acts only while this structure is selected. The speed-up context button is enabled while
    /// crafts remain and the current one has time left, and it is touched only when its state
    /// changes.
    /// </summary>
    protected virtual void UpdateSpeedupButton( bool hasQueue, Game.CraftingProgress progress )
    {
        if ( grid.SelectedEntity != this )
            return;

        var remaining = progress.currentRequired - progress.currentStart.elapsedSeconds( Game.GameServerState.Instance.getTime() );
        bool usable = progress.queued != progress.complete && remaining > 0;
        var buttonObj = UIManager.Instance.hud.contextbar_.GetButtonObject( "ContextButton_SpeedUp" );
        if ( buttonObj != null )
        {
            var button = buttonObj.GetComponent< ContextBarButtonScript >();
            if ( button != null )
            {
                if ( button.Enabled != usable )
                {
                    UIManager.Instance.hud.contextbar_.SetButtonEnabled( "ContextButton_SpeedUp", usable );
                }
            }
        }
    }

    /// <summary>
    /// Handles the decoration menu's answer. Placing starts moving a new decoration at this cell.
    /// Otherwise the collect is validated and executed, and the gained items are shown on the HUD.
    /// </summary>
    void CollectDecoration_ConfirmationSubmitted( CollectDecorationMenu.ConfirmationSubmissionArgs args )
    {
        Game.CraftingProgress crafting;
        bool hasQueue = Game.GameServerState.Instance.craftingProgress( InstanceItem, out crafting );
        if ( !hasQueue || crafting.queued == 0 )
            return;

        var recipe = Game.GameServerState.Instance.getStaticData().recipe( crafting.queuedItems[ 0 ] );
        // The reward static is looked up by database ID from the first reward of the first queued
        // recipe.
        var rewardStatic = Game.GameServerState.Instance.getStaticData().getItemByID( recipe.getRewards()[ 0 ].getDatabaseID() );

        if ( args.Place )
        {
            StartCoroutine(grid.CreateEntityAtAsync(rewardStatic, GridObj.GridChunk, GridObj.GridX, GridObj.GridY, true, true, (entity) =>
                {
                    grid.SelectedEntity = entity;
                    entity.StartMoving();
                    this.Grid.ObjectPlacementSubmission += Grid_ObjectPlacementSubmission;

                    entity.Show();
                }));
        }
        else
        {
            var collectQueue = Game.GameServerState.Instance.craftQueueCollect( InstanceItem );
            if ( craftQueueCollectOffer != null )
            {
                Game.GameServerState.Instance.applyOffer( collectQueue, craftQueueCollectOffer );
            }
            else
            {
                var bestOffer = Game.GameServerState.Instance.findBestOffer( collectQueue, false );
                Game.GameServerState.Instance.applyOffer( collectQueue, bestOffer );
            }

            if ( Game.GameServerState.Instance.isValidCommand( collectQueue, true ) )
            {
                var rewards = Game.GameServerState.Instance.commandReward( collectQueue );
                Game.GameServerState.Instance.commandExecute( collectQueue );
                UIManager.Instance.hud.ItemGained( gameObject, rewards, false ); // We might possible have a Structure Decoration

                Game.GameServerState.ReturnInventoryEntityList( rewards );

                UpdateResultSlotContent();
            }
        }
    }

    /// <summary>
    /// Plays the optional upgrade sound and spawns the optional particle prefab as a child at
    /// notificationOffset.
    /// </summary>
    public virtual void OnUpgrade()
    {
        if ( upgradeComplete != null ){
            AudioManager.PlaySound ( upgradeComplete, AudioManager.SoundContext.ANY );
        }
        if ( upgradeParticlesPrefab != null )
        {
            var popupObj = Instantiate( upgradeParticlesPrefab ) as GameObject;
            popupObj.transform.parent = transform;
            popupObj.transform.localPosition = new Vector3( notificationOffset.x, notificationOffset.y, 0 );
        }
    }

    /// <summary>
    /// Result slots move to the structure's sorting layer so they keep drawing alongside it.
    /// </summary>
    public override void SetAnimSortingLayer( string sortingLayerName )
    {
        base.SetAnimSortingLayer( sortingLayerName );

        for ( var i = 0; i < resultSlots.Count; ++i )
        {
            resultSlots[ i ].SortingLayerName = sortingLayerName;
        }
    }

    /// <summary>
    /// Slots draw just above the structure, ordered by SortIndex, and all slot effects share one
    /// order above every slot. A base of 10 with 3 slots gives slots 11, 12 and 13 and effects 14.
    /// </summary>
    public override void UpdateAnimSortOrder()
    {
        base.UpdateAnimSortOrder();

        if ( GetAnimRenderer() != null )
        {
            var sortingOrder = GetAnimRenderer().SortingLayerOrder;

            for ( var i = 0; i < resultSlots.Count; ++i )
            {
                resultSlots[ i ].SortOrder = sortingOrder + 1 + resultSlots[ i ].SortIndex; // giving rewards 1 higher sorting order than the structures
                resultSlots[ i ].EffectSortOrder = sortingOrder + 1 + resultSlots.Count; // giving rewards 1 higher sorting order than the structures
            }
        }
    }

    public virtual LevelAnimation GetDefaultAnim()
    {
        return idleAnim;
    }

    /// <summary>
    /// Plays the completion sound only when the current craft ended no more than 5 seconds ago. For
    /// example, 122 of 120 seconds gives 2 and plays, while 200 gives 80 and stays silent.
    /// Constructors never play it here.
    /// </summary>
    void PlayCompletedSound()
    {
        Game.Shared.ServerTime now = Game.GameServerState.Instance.getTime();

        Game.CraftingProgress crafting;
        bool hasQueue = Game.GameServerState.Instance.craftingProgress( InstanceItem, out crafting );
        if ( hasQueue )
        {
            // Negative while the craft is still running, which also passes the check.
            float timeDif = crafting.currentStart.elapsedSeconds(now) - crafting.currentRequired;

            if ( timeDif <= 5 )
            {
                //play qualified sound
                Game.StructureStatic staticStructure = ( Game.StructureStatic )InstanceItem.getStaticData();
                if (!(this is UIStructureConstructor))
                    AudioManager.PlaySound( staticStructure.SoundOnComplete, AudioManager.SoundContext.ANY );
            }
        }
    }

    /// <summary>
    /// After the base handling, the placed item is reported to OnCraftCollect as a single-count
    /// item and the slots are refreshed.
    /// </summary>
    protected override void Grid_ObjectPlacementSubmission( Grid.ObjectPlacementArgs args )
    {
        base.Grid_ObjectPlacementSubmission( args );

        // Add to the inventory in the hud if we cancel
        TriggerOnCraftCollect( this,
            new List< Game.InventoryEntity >
            {
                new Game.InventoryEntity( args.EntityStatic.getDatabaseID(), 1 )
            } );

        UpdateResultSlotContent();
    }

    /// <summary>
    /// Raises OnCraftingComplete only when it has subscribers.
    /// </summary>
    protected void TriggerOnCraftingComplete( UIStructure structure, Game.EntityStatic entity )
    {
        if ( OnCraftingComplete != null )
        {
            OnCraftingComplete( structure, entity );
        }
    }

    /// <summary>
    /// Raises OnCraftCollect only when it has subscribers.
    /// </summary>
    protected void TriggerOnCraftCollect( UIStructure structure, IList< Game.InventoryEntity > entities )
    {
        if ( OnCraftCollect != null )
        {
            OnCraftCollect( structure, entities );
        }
    }

    #region Delegates

    /// <summary>
    /// Signatures for the crafting-complete and collect events.
    /// </summary>
    public delegate void OnCraftingCompleteDelegate( UIStructure structure, Game.EntityStatic entity );
    public delegate void OnCraftCollectDelegate( UIStructure structure, IList< Game.InventoryEntity > entities );

    #endregion
}
