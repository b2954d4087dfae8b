/*
 * Obstacle entity on the grid that is cleared by running a removal recipe through the craft queue.
 * DestroyObstacle builds that queue command and a diamond "buy missing" wrapper around it, applies
 * the best offer to each, then hands off to Destroy. Destroy either shows a confirmation popup or
 * validates and executes the command, falling back to a buy-materials prompt whose confirmation
 * runs the wrapper instead. Tick polls crafting progress and calls CollectRewards once a finished
 * recipe yields the structure-destroy reward. When a destruction animation is set, the removing
 * flag then blocks selection until Tick sees the animation end and deletes the entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game;
using Game.Shared;
using Game.Shared.Command;
using Sirenix.OdinInspector;
using UnityCommon.Anim2D;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;


public class UIObstacle : UIStructure
{
    /// <summary>
    /// Animation played in place of the sprite when the obstacle is removed; when it is null the
    /// entity is deleted at once instead.
    /// </summary>
    [ShowInInspector]
    public AnimData2D destructionAnimation;
    ParticleSystem destructionParticle;

    RecipeStatic destructionRecipe;
    
    /// <summary>
    /// Set once the destruction animation starts; Select ignores taps while it is true, and Tick
    /// deletes the entity when the animation finishes.
    /// </summary>
    bool removing;

    /// <summary>
    /// Diamond purchase wrapping destroyCommand, built in DestroyObstacle and run from
    /// PurchaseDestroyObstacle when materials are missing.
    /// </summary>
    GameDiamondsBuyMissing buyMissingCommand;
    /// <summary>
    /// Last craft-queue command built by DestroyObstacle, kept so the confirmation handler can
    /// execute it later.
    /// </summary>
    GameCraftQueueAdd destroyCommand;

    #region UIGameEntity

    public override EntityType Type
    {
        get
        {
            return EntityType.OBSTACLE;
        }
    }

    /// <summary>
    /// Selection is refused while touch is disabled or while the removal animation is playing, so a
    /// vanishing obstacle cannot reopen its menu.
    /// </summary>
    public override void Select()
    {
        if (!AllowTouch)
        {
            return;
        }

        if (removing)
        {
            return;
        }

        base.Select();
    }

    #endregion
    #region UIStructure

    /// <summary>
    /// Builds a collect command for this instance, applies the best offer and runs it only if it
    /// validates. The entity is deselected first when it is the grid's current selection. For each
    /// reward, the structure-destroy item removes the obstacle, by animation or immediately, and
    /// plays the remove sound. The structure-upgrade item is skipped. GENERIC and RECIPE items are
    /// shown as gained in the HUD.
    /// </summary>
    protected override void CollectRewards()
    {
        GameCraftQueueCollect command = GameServerState.Instance.craftQueueCollect(this.InstanceItem);
        this.craftQueueCollectOffer = GameServerState.Instance.findBestOffer(command);
        GameServerState.Instance.applyOffer(command, this.craftQueueCollectOffer);

        if (GameServerState.Instance.isValidCommand(command))
        {
            if (this.GridObj.GridChunk.Owner.SelectedEntity == this)
            {
                this.GridObj.GridChunk.Owner.DeselectEntity();
            }

            // Rewards are read before the command executes; the list is handed back to
            // GameServerState once it has been walked.
            IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(command);
            GameServerState.Instance.commandExecute(command);
            
            if (rewards != null)
            {
                foreach (InventoryEntity item in rewards)
                {
                    if (item.getDatabaseID() == GameServerState.Instance.getStaticData()
                                                  .getPlayerStaticState()
                                                  .getStructureDestroy()
                                                  .getDatabaseID())
                    {
                        //HACK!
                        //Play an anim and destroy the entity ... meh
                        if(this.destructionAnimation != null)
                        {
                            AnimController2D controller = AnimController2D.Create();
                            controller.Init(this.destructionAnimation);
                            controller.TimeScale = 1;
                            controller.ForceIgnoreLoop = true;
                            // Starting the one-shot animation here lets Tick finish the removal
                            // later, once IsAnimationDone reports true.
                            this.GetAnimRenderer().SetAnimData(this.destructionAnimation, -999999, controller);

                            removing = true;
                        }
                        else
                        {
                            GridObj.GridChunk.Owner.DestroyGameEntity(this.GridObj.UIGameEntity);
                        }

                        // The remove sound is played in both branches, whether the entity vanishes
                        // now or after its animation.
                        StructureStatic ss = staticData as StructureStatic;
                        AudioManager.PlaySound(ss.SoundOnRemove, AudioManager.SoundContext.ANY);
                    }
                    else if (item.getDatabaseID() != GameServerState.Instance.getStaticData()
                                                .getPlayerStaticState()
                                                .getStructureUpgrade()
                                                .getDatabaseID())
                    {
                        if (item.getStaticData().getType() == EntityType.GENERIC)
                        {
                            UIManager.Instance.hud.ItemGained(this.gameObject, item);
                        }
                        else if (item.getStaticData().getType() == EntityType.RECIPE)
                        {
                            // Recipe rewards pass false as the extra argument, unlike generic
                            // items.
                            UIManager.Instance.hud.ItemGained(this.gameObject, item, false);
                        }
                    }
                }
                
                GameServerState.ReturnInventoryEntityList(rewards);
            }
            
            // Runs only when the collect command validated; an invalid command leaves
            // notifications untouched.
            DestroyNotification();
        }
    }

    /// <summary>
    /// Returns the active context while queued work is unfinished, e.g. queued 1 and complete 0,
    /// and the plain selected context once every queued item is complete.
    /// </summary>
    protected override ContextStatic SelectedContext()
    {
        CraftingProgress progress;
        GameServerState.Instance.craftingProgress(this.InstanceItem,out progress);
        
        return progress.complete < progress.queued ? this.activeContext : this.selectedContext;
    }

    /// <summary>
    /// Finds and caches the recipe whose first reward is the structure-destroy item. There is no
    /// break, so if several recipes match, the last one in the recipe book wins. When none matches,
    /// the cache stays null and the scan repeats on the next call.
    /// </summary>
    public RecipeStatic GetDestroyRecipe()
    {
        if(this.destructionRecipe == null)
        {
            StructureStatic structure = staticData as StructureStatic;
            foreach(RecipeStaticDbRef recipe in structure.getRecipeBook().getRecipes())
            {
                if(recipe.Object.getRewards() != null 
                   && recipe.Object.getRewards()[0].getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureDestroy().getDatabaseID())
                {
                    this.destructionRecipe = recipe.Object;
                }
            }
        }

        return this.destructionRecipe;
    }

    /// <summary>
    /// Builds the removal command for the destroy recipe and reuses craftQueueAddOffer when one is
    /// already set. That offer is cleared after a successful removal or a declined purchase, so the
    /// next attempt searches again. The buy-missing wrapper always gets a freshly found offer. The
    /// player option then decides whether Destroy shows a confirmation popup first.
    /// </summary>
    public void DestroyObstacle()
    {
        destroyCommand = GameServerState.Instance.craftQueueAdd(InstanceItem, GetDestroyRecipe());

        if(craftQueueAddOffer == null)
        {
            craftQueueAddOffer = GameServerState.Instance.findBestOffer(destroyCommand);    
        }

        GameServerState.Instance.applyOffer(destroyCommand,craftQueueAddOffer);

        buyMissingCommand = GameServerState.Instance.diamondBuyMissing(destroyCommand);
        Offer temp = GameServerState.Instance.findBestOffer(buyMissingCommand);
        GameServerState.Instance.applyOffer(buyMissingCommand, temp);
        
        Destroy(GameServerState.Instance.getPlayerOptions().RemoveObstacleConfirmation, destroyCommand);
    }

    /// <summary>
    /// Acts only when the static data is a STRUCTURE; for any other type nothing happens.
    /// </summary>
    public void Destroy(bool displayConfirmation, ServerCommand command)
    {
        if (staticData.getType() == EntityType.STRUCTURE)
        {
            if (displayConfirmation)
            {
                // The popup text fills ENTITY_NAME with the localized obstacle name, and
                // COST_QUANTITY and COST_ENTITY from the first entry of the command's cost list.
                ConfirmationScript confirm = UIManager.Instance.PushMenu("menu_popup_remove_obstacle", UIManager.Instance.frontPopupRoot).GetComponent<ConfirmationScript>();
                string confirmationString = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("CONFIRMATION_REMOVE_OBSTACLE");
                Regex nameRegex = new Regex("{ENTITY_NAME}");
                Regex valueRegex = new Regex("{COST_QUANTITY}");
                Regex nameEntityRegex = new Regex("{COST_ENTITY}");
                confirmationString = nameRegex.Replace(confirmationString, SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(InstanceItem.getStaticData().getName()));
                List<InventoryEntity> cost = GameServerState.Instance.commandCost(command);
                confirmationString = valueRegex.Replace(confirmationString, cost[0].getCount().ToString());
                confirmationString = nameEntityRegex.Replace(confirmationString, SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(cost[0].getStaticData().getName()));
                confirm.Init(confirmationString);
                // On confirmation the handler executes the stored destroyCommand, not the command
                // argument passed here.
                confirm.ConfirmationSubmitted += RemoveObstacleConfirmation_ConfirmationSubmitted;
            }
            else
            {
                ServerCommand.ValidationCode validation = GameServerState.Instance.commandValidate(command);
                if (validation == ServerCommand.ValidationCode.SUCCESS)
                {
                    // The cost is taken before execution and passed to the HUD as the removed
                    // items.
                    List<InventoryEntity> removed = GameServerState.Instance.commandCost(command);
                    GameServerState.Instance.commandExecute(command);

                    UIManager.Instance.hud.ItemRemoved(removed);
					
                    // Ticking straight away picks up the new crafting progress without waiting for
                    // the next scheduled tick.
                    Tick();
                    Grid.DeselectEntity();

                    // Clearing the cached offer makes the next DestroyObstacle call look up a
                    // fresh best offer.
                    this.craftQueueAddOffer = null;
                }
                else if (validation == ServerCommand.ValidationCode.INSUFFICIENT_LEVEL)
                {
                    string notification = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("ERROR_INSUFFICIENT_LEVEL");
                    Regex levelRegex = new Regex("{REQUIRED_LEVEL}");
                    // The required level shown comes from the destroy recipe, not from the command
                    // that failed validation.
                    notification = levelRegex.Replace(notification, this.GetDestroyRecipe().getLevel().ToString());

                    UIManager.Instance.DisplayNotification(notification);
                }
                else if (validation == ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET)
                {                    
                    string purchaseString = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("CONFIRMATION_BUY_MISSING_MATERIALS");
                    

                    AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError,AudioManager.SoundContext.ANY);

                    Regex valueRegex = new Regex("{DIAMOND_QUANTITY}");
                    // The diamond price shown is that of the wrapped child command, computed from
                    // buyMissingCommand set up in DestroyObstacle.
                    purchaseString = valueRegex.Replace(purchaseString, GameServerState.Instance.commandDiamondCost(buyMissingCommand.ChildCommand).ToString());

                    GameObject confirmObj = UIManager.Instance.DisplayBuyMaterials(purchaseString, command);
                    BuyMaterialsConfirmationScript confirm = confirmObj.GetComponent<BuyMaterialsConfirmationScript>();
                    confirm.ConfirmationSubmitted += PurchaseDestroyObstacle;

                    // Metric parameters are passed as alternating name and value strings.
                    GameServerState.SendMetricEvent("buy_missing", new string[] { "reason", "obstacle", "database_id", this.EntityId.ToString() });
                }
                else
                {
                    // Any other validation result is shown through a key built from its enum name,
                    // e.g. ERROR_ followed by the code.
                    UIManager.Instance.DisplayNotification("ERROR_" + validation.ToString());
                    AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
                }
            }          
        }
    }
    /// <summary>
    /// Runs only on a positive answer and goes through Destroy again without a popup, so the normal
    /// validation and error branches still apply.
    /// </summary>
    void RemoveObstacleConfirmation_ConfirmationSubmitted(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs args)
    {
        if (args.confirmed)
        {
            Destroy(false, destroyCommand);
        }
    }
    /// <summary>
    /// Handles the buy-materials dialog. It first unsubscribes itself when the sender is a
    /// ConfirmationScript, so reopening the dialog does not stack handlers. On confirmation the
    /// diamond wrapper is validated and, if it passes, executed through Destroy. The HUD diamond
    /// count is then refreshed from the inventory.
    /// </summary>
    void PurchaseDestroyObstacle(object sender, ConfirmationScript.ConfirmationEventArgs args)
    {
        if (sender is ConfirmationScript)
        {
            (sender as ConfirmationScript).ConfirmationSubmitted -= PurchaseDestroyObstacle;
        }
        if (args.confirmed)
        {
            ServerCommand.ValidationCode validation = GameServerState.Instance.commandValidate(buyMissingCommand);
            if (validation == ServerCommand.ValidationCode.SUCCESS)
            {
                Destroy(false, buyMissingCommand);
                UIManager.Instance.hud.GetComponent<HUDScript>().SetDiamonds(GameServerState.Instance.getPlayerInventory().count(GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds().getDatabaseID()));
            }
            else
            {
                if (validation == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)
                {
                    // Too few diamonds opens the currency purchase screen for the same wrapper
                    // command; other failures only show a notification.
                    UIManager.Instance.DisplayBuyCurrency("ERROR_" + validation.ToString(), buyMissingCommand);
                }
                else
                {
                    UIManager.Instance.DisplayNotification("ERROR_" + validation.ToString());
                }
                AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
            }
        }
        else
        {
            // Declining the purchase discards the cached offer so the next removal attempt
            // recomputes it.
            this.craftQueueAddOffer = null;
        }
    }



    /// <summary>
    /// Both arguments are ignored; only the result slot is refreshed.
    /// </summary>
    protected override void UpdateCraftingProgress(bool hasQueue, CraftingProgress progress)
    {
        UpdateResultSlotContent();
    }

    #endregion
    #region Behavior
    /// <summary>
    /// Runs the base tick first, then finishes a pending animated removal. While the instance
    /// exists, it checks whether any queued item has completed. If the first queued recipe rewards
    /// the structure-destroy item, compared here by static data reference, rewards are collected,
    /// which removes the obstacle without any tap from the player.
    /// </summary>
    public override void Tick()
    {
        base.Tick();

        if (removing)
        {
            if(GetAnimRenderer().AnimController.IsAnimationDone)
            {
                Debug.Log("UIOBSTACLE: Anim done.  Destroying.");
                GridObj.GridChunk.Owner.DestroyGameEntity(this.GridObj.UIGameEntity);
            }
        }

        if(this.InstanceItem != null)
        {
            CraftingProgress progress;
            GameServerState.Instance.craftingProgress(this.InstanceItem, out progress);
            if(progress.complete > 0)
            {
                RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(progress.queuedItems[0]);
                bool hasDestruction = false;
                for (int i = 0; i < recipe.getRewards().Count; i++)
                {
                    if (recipe.getRewards()[i].getStaticData() == GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureDestroy())
                    {
                        hasDestruction = true;
                        break;
                    }
                }
                if(hasDestruction)
                {
                    CollectRewards();
                }
            }
        }
    }
    #endregion
}
