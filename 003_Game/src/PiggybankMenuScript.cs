/*
 * Piggybank popup that prepares and runs the commands for breaking the player's piggybank.
 * populate fills commandsToRun and sets the diamond and button labels: a mail attachment whose
 * rewards include the hammer queues the mail collect plus a piggybank collect; otherwise a plain
 * piggybank collect is tried, or a store purchase of the hammer when it fails validation for a
 * reason other than its cost. PurchasePiggybank revalidates and executes the queued commands, then
 * closes. Coin count changes rerun populate, and the menu fades in on its first Update and out on
 * Pop.
 */
using UnityEngine;
using System.Collections;
using Game.Shared.Command;
using Game;
using UnityIAP;
using System.Collections.Generic;
using Game.Shared;
using UnityCommon.Singleton;

public class PiggybankMenuScript : MenuScript
{
    public UIWidget animationRoot;
    public UILabel buyLabel;
    public UILabel diamondAmount;
    /// <summary>
    /// False until the first Update runs the anchoring and the fade in.
    /// </summary>
    private bool menuLoaded = false;
	public TweenAlpha introTweenAlpha;
    private bool boxColliderModified = false;
    private bool boxColliderEnabled;

    /// <summary>
    /// When both ids are non-empty, populate takes the mail path; both are cleared after a
    /// purchase.
    /// </summary>
    public string mailId;
    public string attachmentId;

	/// <summary>
	/// Commands run in order when the button is pressed; rebuilt by every populate.
	/// </summary>
	List<ServerCommand> commandsToRun = new List<ServerCommand>();

    protected override void Awake()
    {
        base.Awake();

        UIWidget widget = this.GetComponent<UIWidget>();
        // Re-anchors the animation root whenever this widget changes.
        widget.onChange += WidgetUpdated;
    }

    protected override void Start()
	{
		base.Start();

		AnchorToEdges();

		// Detached again in OnDestroy.
		UIManager.Instance.hud.ItemQuantityModified += Hud_ItemQuantityModified;

		populate();
	}

	protected void OnDestroy()
	{
		UIManager.Instance.hud.ItemQuantityModified -= Hud_ItemQuantityModified;
	}

    private void populate()
    {
		// Cleared first, so a still empty list after the mail block selects the non-mail path.
		commandsToRun.Clear();

		//Mail Plumbing
		if (!string.IsNullOrEmpty(mailId)
			&& !string.IsNullOrEmpty(attachmentId))
		{
			GameMailCollect mailCollect;
			// Builds the mail collect with the current island's id and applies its best offer; it
			// is queued only if its rewards include the hammer.
			mailCollect = GameServerState.Instance.collectMailItem(mailId, attachmentId, 0, -1, -1, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), false);
			Offer offer = GameServerState.Instance.findBestOffer(mailCollect, false);
			GameServerState.Instance.applyOffer(mailCollect, offer);

			//We must have hammer to open
			bool hasHammer = false;
			IList<InventoryEntity> rewards = mailCollect.reward(GameServerState.Instance.getActivePlayer());
			for (int i = 0; rewards != null && i < rewards.Count; i++)
			{
				// OR-accumulates over the rewards, so any hammer among them is enough.
				hasHammer |= (rewards[i].getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankHammer().getDatabaseID());
			}

			if (hasHammer)
			{
				commandsToRun.Add(mailCollect);

				//Open
				GamePiggybankCollect piggyCollect;
				// The collect uses the hammer id, the player's current coin count and the mail id,
				// with the strongest diamond multiplier coupon applied.
				piggyCollect = GameServerState.Instance.collectPiggybank(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankHammer().getDatabaseID(), GameServerState.Instance.getActivePlayer().getInventory().count(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID()), mailId);
				offer = GameServerState.Instance.findStrongestOffer(piggyCollect, Offer.CouponType.DIAMOND_MULTIPLIER, false);
				GameServerState.Instance.applyOffer(piggyCollect, offer);
                commandsToRun.Add(piggyCollect);

                diamondAmount.text = "0";
                rewards = piggyCollect.reward(GameServerState.Instance.getActivePlayer());
                // Shows the diamond reward grouped by thousands, or 0 when there is none; with
                // several diamond entries the last one wins.
                for (int i = 0; i < rewards.Count; i++)
                {
                    if (rewards[i].getDatabaseID() == GameServerStateBase.DiamondsID())
                    {
                        diamondAmount.text = HUDScript.ToFormattedThousands(rewards[i].getCount());
                    }
                }

				buyLabel.text = "TEMP_COLLECT";
			}
		}


		//Non-mail plumbing
		if (commandsToRun.Count == 0)
		{
			// Reached when no mail ids were given or the mail rewards held no hammer.
			GamePiggybankCollect piggyCollect;
			piggyCollect = GameServerState.Instance.collectPiggybank(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankHammer().getDatabaseID(), GameServerState.Instance.getActivePlayer().getInventory().count(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID()), null);
			Offer offer = GameServerState.Instance.findStrongestOffer(piggyCollect, Offer.CouponType.DIAMOND_MULTIPLIER, false);
			GameServerState.Instance.applyOffer(piggyCollect, offer);

            diamondAmount.text = "0";
            IList<InventoryEntity> rewards = piggyCollect.reward(GameServerState.Instance.getActivePlayer());
			for (int i = 0; i < rewards.Count; i++)
			{
				if (rewards[i].getDatabaseID() == GameServerStateBase.DiamondsID())
				{
					diamondAmount.text = HUDScript.ToFormattedThousands(rewards[i].getCount());
				}
			}

			// Only this path validates before queueing: OK queues the collect, INVALID_COST_LIST
			// shows the empty label, any other code falls through to a hammer purchase.
			var invalidCode = GameServerState.Instance.commandValidate(piggyCollect);
			if (invalidCode == ServerCommand.ValidationCode.OK)
			{
				commandsToRun.Add(piggyCollect);
				buyLabel.text = "TEMP_COLLECT";
			}
			else if (invalidCode == ServerCommand.ValidationCode.INVALID_COST_LIST)
			{
				buyLabel.text = "TEMP_EMPTY";
			}
			else
			{
				// Uses the first store item for the hammer id; when there is none nothing is
				// queued, so PurchasePiggybank returns at once.
				PurchasableItem[] items = SingletonBehaviour<IAPHandler>.Instance.getItems(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankHammer().getDatabaseID());
				if (items.Length > 0)
				{
					var clientPurchaseCommand = new ClientGameMakePurchase(GameServerState.Instance.getTime(), GameServerState.Instance.getActiveUserId(), items[0]);
					offer = GameServerState.Instance.findStrongestOffer(clientPurchaseCommand, Offer.CouponType.DIAMOND_MULTIPLIER, false);
					GameServerState.Instance.applyOffer(clientPurchaseCommand, offer);
					commandsToRun.Add(clientPurchaseCommand);
					buyLabel.text = "TEMP_BUY";
				}
				else
				{
					buyLabel.text = "TEMP_TOTALLY_BROKEN";
				}
			}
		}
    }

	void Hud_ItemQuantityModified(HUDScript.ItemQuantityModifiedArgs args)
	{
		for (int i = 0; i < args.inventoryEntities.Length; i++)
		{
			// Any entity matching the piggybank coin triggers a rebuild so the preview follows the
			// new count.
			if (args.inventoryEntities[i].getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID())
			{
				populate();
			}
		}
	}

    void Update()
    {
        // Runs once, on the first frame the menu updates.
        if (!menuLoaded)
        {
            WidgetUpdated();
            Transition(true);
            menuLoaded = true;
        }
    }

    private void Transition(bool forward)
	{
		if (forward)
		{
			introTweenAlpha.PlayForward();
		}
		else
		{
			// The delay is reset so the fade out starts at once; FadeOutComplete is added as a
			// one-shot finish callback that completes the transition.
			introTweenAlpha.delay = 0f;
			introTweenAlpha.PlayReverse();
            EventDelegate.Add(introTweenAlpha.onFinished, FadeOutComplete, true);
        }
	}

    void FadeOutComplete()
    {
        TransitionComplete();
    }

    public override void Pop()
    {
		base.Pop ();
		Transition(false);
	}

    public void PurchasePiggybank()
    {
		// Nothing was prepared, so the press does nothing and the menu stays open.
		if (commandsToRun.Count == 0)
		{
			return;
		}

		for (int i = 0; i < commandsToRun.Count; i++)
		{
			// Each command is validated again at press time; one that fails is skipped while the
			// others still execute.
			var invalidCode = GameServerState.Instance.commandValidate(commandsToRun[i]);
			if (invalidCode == ServerCommand.ValidationCode.OK)
			{
				GameServerState.Instance.commandExecute(commandsToRun[i]);
			}
		}

		// Clears the ids so a later populate on this instance does not take the mail path again.
		mailId = null;
		attachmentId = null;
		UIManager.Instance.PopSpecificMenu(this.gameObject);
    }

    void WidgetUpdated()
    {
        // Pins the right anchor at zero offset, then forces NGUI to recompute anchors and redraw.
        animationRoot.rightAnchor.absolute = 0;

        animationRoot.ResetAndUpdateAnchors();
        animationRoot.MarkAsChanged();
    }
}
