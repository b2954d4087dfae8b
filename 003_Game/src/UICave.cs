/*
 * Runs a cave structure on the island grid. When nothing is queued, selecting the cave opens the
 * cave menu, and BeginMission sends a monster away by running an explore command and hiding that
 * monster's entity behind a placeholder. While a mission is queued, the cave shows a monster
 * display widget instead. On grid setup it rebuilds the placeholder for the monster named in the
 * cave results, waiting on the grid's creation event if that entity doesn't exist yet.
 * ForceCollectRewards runs the collect command and raises OnForceCollectRewardsEvent so
 * placeholders can check whether to dismiss themselves, then gives out the rewards;
 * placeholderLookup tracks each placeholder until it reports its own destruction.
 */
using UnityEngine;
using UnityCommon;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;

public class UICave : UIStructure
{
    public delegate void OnForceCollectRewardsDelegate();

    [ShowInInspectorAttribute]
    public GameObject caveMonsterDisplayPrefab;
    [ShowInInspectorAttribute]
    public GameObject craftingCompleteNotificationPrefab;
    /// <summary>
    /// Raised in ForceCollectRewards after the collect command runs; each placeholder created here
    /// subscribes its CheckDismissal and unsubscribes when destroyed.
    /// </summary>
    public event OnForceCollectRewardsDelegate OnForceCollectRewardsEvent;

    /// <summary>
    /// Maps each replaced entity to its placeholder, so an entity is never given two placeholders.
    /// </summary>
    private Dictionary<UIGameEntity, UIPlaceholder> placeholderLookup;
    /// <summary>
    /// Created on demand in DisplayMenu while a mission is queued; it stays set once created and is
    /// hidden, not cleared, by Deselect and Tick.
    /// </summary>
    private MonsterDisplayWidget caveMonsterDisplay;

    protected override void Awake()
    {
        base.Awake();

        placeholderLookup = new Dictionary<UIGameEntity, UIPlaceholder>();
    }

    public override GameObject CreateNotificationObject()
    {
        // If the HUD already has an icon for this cave, that icon is reused rather than creating a
        // second one.
        NotificationIcon icon = UIManager.Instance.hud.GetNotificationIconForEntity(this);

        if (icon != null)
        {
            return icon.gameObject;
        }

        GameObject notificationObject = (GameObject)Instantiate(craftingCompleteNotificationPrefab);
        icon = notificationObject.GetComponent<NotificationIcon>();
        icon.Init(this);

        ReparentNotifiation(notificationObject);
        RegisterNotification(icon);

        return notificationObject;
    }

    public override void InitOnGrid()
    {
        base.InitOnGrid();

        ApplyPlaceholders();
    }

    void ApplyPlaceholders()
    {
        Game.CraftingProgress craftingProgress;
        // The queued count is read whether or not a progress entry was found.
        bool found = Game.GameServerState.Instance.craftingProgress(InstanceItem, out craftingProgress);

        // A queued count above zero means a mission is under way, so the monster sent out should
        // appear as a placeholder.
        if (craftingProgress.queued > 0 )
        {
            Game.Shared.CaveResults results = Game.GameServerState.Instance.resultsCaveCollect(InstanceItem as Game.Structure);

            if (results != null && results.worldEntity != null)
            {
                //Check if we made the monster already
                if (Grid.IslandEntityMap.ContainsKey(results.worldEntity.getInstanceId()))
                {
                    ReplaceWithPlaceholder(Grid.IslandEntityMap[results.worldEntity.getInstanceId()]);
                }
                else //If not, wait for it to be created
                {
                    // The monster's entity isn't on the grid yet, so the cave listens for new
                    // entities and the handler swaps it in once it shows up.
                    Grid.UIGameEntityCreated += Grid_UIGameEntityCreated;
                }
            }
        }
    }

    void Grid_UIGameEntityCreated(UIGameEntity gameEntity)
    {
        Game.Shared.CaveResults results = Game.GameServerState.Instance.resultsCaveCollect(InstanceItem as Game.Structure);

        // Only the entity whose instance ID matches the cave results' world entity counts; any
        // other created entity leaves the subscription in place.
        if (results != null && results.worldEntity != null && results.worldEntity.getInstanceId() == gameEntity.InstanceItem.getInstanceId())
        {
            ReplaceWithPlaceholder(gameEntity);
            // Unsubscribing after the match stops this handler from running for every later entity
            // creation.
            Grid.UIGameEntityCreated -= Grid_UIGameEntityCreated;
        }
    }



    protected override void CollectRewards()
    {
        activeMenu = UIManager.Instance.PushMenu("menu_cave_rewards");

        CaveRewardMenuScript script = activeMenu.GetComponent<CaveRewardMenuScript>();
        script.target = this;
        script.Init(this);
    }

    protected override void DisplayMenu()
    {
        Game.CraftingProgress craftingProgress;
        bool found = Game.GameServerState.Instance.craftingProgress(InstanceItem, out craftingProgress);

        // With nothing queued the cave is idle and opens its own menu; otherwise the monster
        // display is created once, and only when the results name a world entity.
        if (craftingProgress.queued == 0)
        {
            activeMenu = UIManager.Instance.PushMenu("menu_cave");
            activeMenu.GetComponent<MenuScript>().target = this;
            activeMenu.GetComponent<MenuScript>().Init();
        }
        else if (caveMonsterDisplay == null)
        {
            Game.Shared.CaveResults result = Game.GameServerState.Instance.resultsCaveCollect(InstanceItem as Game.Structure);

            if (result != null && result.worldEntity != null)
            {
                caveMonsterDisplay = NGUITools.AddChild(UIManager.Instance.hud.UIWorldElementRoot, caveMonsterDisplayPrefab).GetComponent<MonsterDisplayWidget>();
                caveMonsterDisplay.Init(this, result.worldEntity.getStaticData());
            }
        }
    }

    public void ForceCollectRewards()
    {
        // The collect command gets the best offer applied before it is checked, so validation sees
        // the command with that offer.
        Game.Shared.Command.GameCraftQueueCollect cmd = Game.GameServerState.Instance.craftQueueCollect(InstanceItem);
        Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(cmd, false);
        Game.GameServerState.Instance.applyOffer(cmd, offer);

        if (Game.GameServerState.Instance.isValidCommand(cmd, true))
        {
            GridObj.GridChunk.Owner.DeselectEntity();

            Game.CraftingProgress craftingProgress;
            bool found = Game.GameServerState.Instance.craftingProgress(InstanceItem, out craftingProgress);

            float delay = 0;

            // Rewards are handed out only if at least one crafted item is complete; otherwise the
            // method skips straight to refreshing the result slot.
            if(craftingProgress.complete > 0)
            {
                // Check if old cave
                Game.RecipeStatic recipe = Game.GameServerState.Instance.getStaticData().recipe(craftingProgress.queuedItems[0]);
                // If the first queued recipe lists no rewards, the method returns before executing
                // the command, and UpdateResultSlotContent is skipped as well.
                if(recipe.getRewards().Count == 0)
                {
                    return;
                }

                // Rewards are read from the command before it runs.
                IList<Game.InventoryEntity> rewards = Game.GameServerState.Instance.commandReward(cmd);
                Game.GameServerState.Instance.commandExecute(cmd);

                if(OnForceCollectRewardsEvent != null)
                {
                    // Raised after execution, so each placeholder's dismissal check sees the cave
                    // results as they are after collection.
                    OnForceCollectRewardsEvent();
                }

                // GENERIC and RECIPE rewards are collected one after another, 0.2 seconds apart.
                // For example GENERIC, RECIPE, GENERIC would be collected at 0, 0.2 and 0.4
                // seconds.
                foreach (Game.InventoryEntity ie in rewards)
                {
                    Game.EntityStatic es = ie.getStaticData();
                    Game.Shared.EntityType esType = es.getType();

                    if (esType == Game.Shared.EntityType.GENERIC)
                    {
                        StartCoroutine(CollectReward(ie, delay));
                        delay += 0.2f;
                    }

                    if (esType == Game.Shared.EntityType.RECIPE)
                    {
                        StartCoroutine(CollectReward(ie, delay));
                        delay += 0.2f;
                    }
                    else if (esType == Game.Shared.EntityType.STRUCTURE && es == EntityStatic)
                    {
                        continue;
                    }
                    else if (esType == Game.Shared.EntityType.STRUCTURE || esType == Game.Shared.EntityType.DECORATION || esType == Game.Shared.EntityType.MONSTER)
                    {
                        // Placeable rewards are created at the cave's grid cell, then selected and
                        // set moving so the player can place them; the placement-submission
                        // handler is subscribed for each one.
                        StartCoroutine
                            (
                                grid.CreateEntityAtAsync(es, GridObj.GridChunk, GridObj.GridX, GridObj.GridY, true, false,
                                (x) =>
                                {
                                    grid.SelectedEntity = x;
                                    x.StartMoving();
                                    Grid.ObjectPlacementSubmission += Grid_ObjectPlacementSubmission;
                                })
                            );
                    }
                }

                TriggerOnCraftCollect(this, rewards);

                // The list goes back to a pool once the listeners have had it, while CollectReward
                // coroutines still run later; that is why they copy what they need first.
                Game.GameServerState.ReturnInventoryEntityList(rewards, true);
            }
            UpdateResultSlotContent();
        }
    }

    IEnumerator CollectReward(Game.InventoryEntity reward, float delay)
    {
        // Code before the first yield runs synchronously inside StartCoroutine, so this copy is
        // made before ForceCollectRewards returns the rewards list to the pool.
        Game.InventoryEntity ie = new Game.InventoryEntity(reward.getDatabaseID(), reward.getCount()); ;
        yield return new WaitForSeconds(delay);
        CollectCompletedItem(ie);
    }

    public bool BeginMission(Game.Monster monster)
    {
        bool success = false;

        Game.Shared.Command.GameExploreCave cmd = Game.GameServerState.Instance.exploreCave(InstanceItem, monster);
        Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(cmd, false);
        Game.GameServerState.Instance.applyOffer(cmd, offer);
        // A NONE validation code means the command may run; every other code is reported to the
        // player as a notification.
        var valid = Game.GameServerState.Instance.commandValidate(cmd);

        if (valid == Game.Shared.Command.ServerCommand.ValidationCode.NONE)
        {
            Game.GameServerState.Instance.commandExecute(cmd);
            success = true;
            // The monster that was sent out is hidden behind a placeholder straight away, without
            // waiting for the grid setup that ApplyPlaceholders handles.
            ReplaceWithPlaceholder(Grid.IslandEntityMap[monster.getInstanceId()]);

        }
        else if (valid == Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_LEVEL)
        {
            string message = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("ERROR_INSUFFICIENT_LEVEL");

            Regex LevelString = new Regex(@"{REQUIRED_LEVEL}");
            // The required level comes from the cave recipe for this cave and monster, and it
            // replaces every {REQUIRED_LEVEL} token in the localized message.
            message = LevelString.Replace(message, Game.GameServerState.Instance.findCaveRecipe(InstanceItem as Game.Structure, monster).getLevel().ToString());

            UIManager.Instance.DisplayNotification(message);
        }
        else
        {
            // Other codes are shown under a key built from the enum name, so a code named X
            // displays "ERROR_X".
            UIManager.Instance.DisplayNotification("ERROR_" + valid.ToString());
        }

        return success;
    }


    public void ReplaceWithPlaceholder(UIGameEntity replacing)
    {
        // An entity that already has a placeholder is left alone, so repeat calls from
        // ApplyPlaceholders, the creation handler or BeginMission create no duplicates.
        if (!placeholderLookup.ContainsKey(replacing))
        {
            GameObject placeholderObj = (GameObject)Instantiate(placeholderPrefab);
            UICavePlaceholder placeholder = placeholderObj.GetComponent<UICavePlaceholder>();
            placeholder.Init(replacing, this);
            placeholder.OnPlaceholderDestroyed += placeholder_onDestroyEvent;

            // The placeholder is checked again on each forced collection and may also be dismissed
            // only when CanDismiss allows it.
            OnForceCollectRewardsEvent += placeholder.CheckDismissal;
            placeholder.AddDismissCondition(CanDismiss);
            replacing.OnReplacedWithPlaceholder(placeholder);

            placeholderLookup.Add(replacing, placeholder);
        }
    }

    public bool CanDismiss(UIPlaceholder placeholder)
    {
        // Dismissal is allowed when the cave has no results, or when its results name a different
        // world entity than the one this placeholder hides. If the results exist but name no world
        // entity, the placeholder stays.
        Game.Shared.CaveResults results = Game.GameServerState.Instance.resultsCaveCollect(InstanceItem as Game.Structure);

        return results == null || (results.worldEntity != null && results.worldEntity.getInstanceId() != placeholder.ReplacingEntity.InstanceItem.getInstanceId());
    }

    protected override Game.ContextStatic SelectedContext()
    {
        Game.CraftingProgress craftingProgress;
        bool found = Game.GameServerState.Instance.craftingProgress(InstanceItem, out craftingProgress);

        // An idle cave (nothing queued) uses selectedContext, and a busy cave uses activeContext.
        return craftingProgress.queued == 0 ? selectedContext : activeContext;
    }

    void placeholder_onDestroyEvent(UIPlaceholder placeholder)
    {
        // The lookup entry and both subscriptions are removed together, so the forced-collection
        // event no longer reaches a destroyed placeholder.
        if (placeholderLookup.ContainsKey(placeholder.ReplacingEntity))
        {
            placeholderLookup.Remove(placeholder.ReplacingEntity);
            OnForceCollectRewardsEvent -= placeholder.CheckDismissal;
            placeholder.OnPlaceholderDestroyed -= placeholder_onDestroyEvent;
        }
    }

    public override void Deselect()
    {
        base.Deselect();
        if (caveMonsterDisplay != null)
        {
            caveMonsterDisplay.Hide();
        }
    }

    public override void Tick()
    {
        base.Tick();
        if(caveMonsterDisplay != null)
        {
            Game.CraftingProgress progress;
            bool foundProgress = Game.GameServerState.Instance.craftingProgress(InstanceItem, out progress);
            if(foundProgress)
            {
                // Once every queued item is complete, the mission has ended and the monster
                // display is hidden. It is only checked while a display exists and progress was
                // found.
                if(progress.queued == progress.complete)
                {
                    caveMonsterDisplay.Hide();
                }
            }
        }
    }
}
