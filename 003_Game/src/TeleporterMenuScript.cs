/*
 * Runs a two-step teleport menu. The island list shows first, and picking an island reveals a
 * monster list for it. An island the player does not own is first added through a validated
 * command. Dropping a monster stores its prep command and arguments in fields, then asks for
 * confirmation, and the confirmation handlers read those fields back. A valid command goes through
 * HandleTeleport. A currency shortfall detours through a diamond buy-missing prompt, whose
 * confirmation re-enters HandleTeleport with that command.
 */
using UnityEngine;

using System;
using System.Text.RegularExpressions;

public class TeleporterMenuScript : MenuScript {

    public TeleportIslandList islandList;
    public TeleportMonsterList monsterList;

    public Transform reparentTarget;

    /// <summary>
    /// The island list starts visible and the monster list hidden. The monster list becomes active
    /// only on the first island selection.
    /// </summary>
    public override void Init() {
        base.Init();

        ScaleToScreen();

        islandList.gameObject.SetActive(true);
        monsterList.gameObject.SetActive(false);

        islandList.IslandSelected += TeleportIslandList_IslandSelected;
        monsterList.MonsterDropped += TeleportMonsterList_MonsterDropped;

        islandList.Init(target.InstanceItem);
    }

    public override void Pop() {
        base.Pop();
        TransitionComplete();
    }

    /// <summary>
    /// The activeSelf check limits the slide, the scale and the reveal of the monster list to the
    /// first selection. Later selections only re-initialise the monster list.
    /// </summary>
    void TeleportIslandList_IslandSelected(TeleportIslandList.IslandSelectedArgs args) {
        if(!monsterList.gameObject.activeSelf) {
            islandList.positionTween.PlayForward();
            islandList.scaleTween.PlayForward();
            monsterList.gameObject.SetActive(true);
            monsterList.Show();
        }

        // An unowned island goes through the usual command flow: build, attach the best offer,
        // validate, and execute only on VALID. Any other code is ignored, and the monster list is
        // initialised either way.
        if(!Game.GameServerState.Instance.hasIsland(args.islandStatic.getDatabaseID()))
        {
            Game.Shared.Command.GameAddIsland cmd = Game.GameServerState.Instance.addIsland(args.islandStatic.getDatabaseID());
            
            Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(cmd);
            Game.GameServerState.Instance.applyOffer(cmd, offer);

            Game.Shared.Command.ServerCommand.ValidationCode validationCode = Game.GameServerState.Instance.commandValidate(cmd);
            if (validationCode == Game.Shared.Command.ServerCommand.ValidationCode.VALID)
            {
                Debug.Log("ISLAND NOT FOUND.  ADDING");
                Game.GameServerState.Instance.commandExecute(cmd);
            }
        }

        monsterList.Init(this, args.islandStatic, args.monsterList);
    }

    /// <summary>
    /// These fields are shared between the drop handler and the two confirmation handlers. They
    /// hold the dropped monster's arguments, the prep command from the drop, and the buy-missing
    /// command built on a currency shortfall.
    /// </summary>
    TeleportMonsterList.MonsterDroppedArgs queuedArgs;
    Game.Shared.Command.GameDiamondsBuyMissing buyMissingCommand;
    Game.Shared.Command.GameTeleportPrep2 teleportPrepCommand;
    /// <summary>
    /// The prompt text is built first by putting the localized monster, island and core-island
    /// names into their placeholders. A LAST_ENTITY_OF_TYPE result then refuses the move and
    /// returns the monster to the list instead of prompting.
    /// </summary>
    void TeleportMonsterList_MonsterDropped(TeleportMonsterList.MonsterDroppedArgs args) {
        teleportPrepCommand = args.command;

        string confirmationString = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_TELEPORT_MONSTER");
        Regex Regex = new Regex("{MONSTER_NAME}");
        confirmationString = Regex.Replace(confirmationString, SOLVEDEXLocalization.Instance.getString(args.monster.getName()));
        
        Regex = new Regex("{ISLAND_NAME}");
        confirmationString = Regex.Replace(confirmationString, SOLVEDEXLocalization.Instance.getString(args.islandStatic.getIslandName()));
        
        Regex = new Regex("{CORE_ISLAND_NAME}");
        confirmationString = Regex.Replace(confirmationString, SOLVEDEXLocalization.Instance.getString(Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland().getIslandName()));

        queuedArgs = args;

        if (Game.GameServerState.Instance.commandValidate(teleportPrepCommand) == Game.Shared.Command.ServerCommand.ValidationCode.LAST_ENTITY_OF_TYPE) {
            UIManager.Instance.DisplayNotification("ERROR_TELEPORT_LAST_MONSTER");
            monsterList.ReturnDropped();
        }
        else {
            GameObject confirmation = UIManager.Instance.DisplayConfirmation(confirmationString);
            ConfirmationScript confirmationScript = confirmation.GetComponent<ConfirmationScript>();
            confirmationScript.ConfirmationSubmitted += ConfirmTeleport_ConfirmationSubmitted;
        }
    }

    /// <summary>
    /// The dropped UI object and the monster's grid entity are removed before the command executes.
    /// The entity is found in IslandEntityMap by the monster's instance id cast to int. Coins and
    /// diamonds are re-read afterwards, so the HUD shows what the command spent.
    /// </summary>
    void HandleTeleport(Game.Monster monster, Game.Shared.Command.ServerCommand command) {
        NGUITools.Destroy(queuedArgs.gameObject);
        Grid g = Camera.main.GetComponent<CameraScroller>().grid;
        g.DestroyGameEntity(g.IslandEntityMap[(int)monster.getInstanceId()]);
        Game.GameServerState.Instance.commandExecute(command);
        g.DeselectEntity();


        UIManager.Instance.hud.GetComponent<HUDScript>().SetCoins(Game.GameServerState.Instance.getPlayerInventory().count((long)Game.Shared.GameServerStateBase.CoinsID()));
        UIManager.Instance.hud.GetComponent<HUDScript>().SetDiamonds(Game.GameServerState.Instance.getPlayerInventory().count((long)Game.Shared.GameServerStateBase.DiamondsID()));

        #region Refresh Favorite

		// A favourite monster gets a refresh-favourites command through the same offer, validate
		// and execute-if-VALID flow. An invalid result is skipped silently.
		if ((monster is Game.Monster) && monster.getFavorite())
		{
			Game.Shared.Command.GameEntityRefreshFavorite command2 = Game.GameServerState.Instance.refreshFavorites(monster.getInstanceId());
			Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(command2);
			Game.GameServerState.Instance.applyOffer(command2, offer);
			Game.Shared.Command.ServerCommand.ValidationCode validationCode = Game.GameServerState.Instance.commandValidate(command2);
			if (validationCode == Game.Shared.Command.ServerCommand.ValidationCode.VALID)
			{
				Game.GameServerState.Instance.commandExecute(command2);
			}
		}

		#endregion
	}
    
    /// <summary>
    /// The prep command is validated again at confirmation time. VALID teleports, and
    /// INSUFFICIENT_CURRENCY opens the buy-missing prompt. Any other code shows a notification
    /// keyed "ERROR_" plus the code name, such as ERROR_LAST_ENTITY_OF_TYPE, and returns the
    /// monster. Declining also returns it.
    /// </summary>
    void ConfirmTeleport_ConfirmationSubmitted(object sender, ConfirmationScript.ConfirmationEventArgs args) {
        if(args.confirmed) {
            Game.Monster monster = queuedArgs.monster;
            Game.Shared.Command.ServerCommand.ValidationCode validationCode = Game.GameServerState.Instance.commandValidate(teleportPrepCommand);
            if(validationCode == Game.Shared.Command.ServerCommand.ValidationCode.VALID) {
                HandleTeleport(monster, teleportPrepCommand);
            } else if(validationCode == Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY) {
                ShowMissingMaterialsPrompt(teleportPrepCommand);
            } else {
                UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
                AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError);
                monsterList.ReturnDropped();
            }
        } else {
            monsterList.ReturnDropped();
        }
    }

    /// <summary>
    /// This handler works like the teleport confirmation, but for the buy-missing command, which
    /// HandleTeleport executes in place of the prep command. INSUFFICIENT_CURRENCY here opens the
    /// buy-currency screen for that command.
    /// </summary>
    void ConfirmBuyMaterials_ConfirmationSubmitted(object sender, ConfirmationScript.ConfirmationEventArgs args) {
        if(args.confirmed) {
            Game.Monster monster = queuedArgs.monster;
            Game.Shared.Command.ServerCommand.ValidationCode validationCode = Game.GameServerState.Instance.commandValidate(buyMissingCommand);
            if(validationCode == Game.Shared.Command.ServerCommand.ValidationCode.VALID) {
                HandleTeleport(monster, buyMissingCommand);
            } else {
                if(validationCode == Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY) {
                    UIManager.Instance.DisplayBuyCurrency("ERROR_" + validationCode.ToString(), buyMissingCommand);
                } else {
                    UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
                }
                AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError);
                monsterList.ReturnDropped();
            }
        } else {
            monsterList.ReturnDropped();
        }
    }

    /// <summary>
    /// The buy-missing command is built from the teleportPrepCommand field and given its best
    /// offer, ready for later validation. The diamond figure in the text comes from
    /// commandDiamondCost of the argument. A "buy_missing" metric with reason "teleport" is sent
    /// each time.
    /// </summary>
    public void ShowMissingMaterialsPrompt(Game.Shared.Command.GameTeleportPrep2 command) {
        buyMissingCommand = Game.GameServerState.Instance.diamondBuyMissing(teleportPrepCommand);
        Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(buyMissingCommand);
        Game.GameServerState.Instance.applyOffer(buyMissingCommand, offer);

        string confirmationString = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_BUY_MISSING_MATERIALS");
        Regex Regex = new Regex("{DIAMOND_QUANTITY}");
        confirmationString = Regex.Replace(confirmationString, Game.GameServerState.Instance.commandDiamondCost(command).ToString());
        GameObject confirmation = UIManager.Instance.DisplayBuyMaterials(confirmationString, command);
        confirmation.GetComponent<BuyMaterialsConfirmationScript>().ConfirmationSubmitted += ConfirmBuyMaterials_ConfirmationSubmitted;
        AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError);

        Game.GameServerState.SendMetricEvent("buy_missing", new string[]{ "reason", "teleport" });
    }
}
