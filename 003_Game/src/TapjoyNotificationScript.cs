/*
 * Notification menu that totals the diamond and coin attachments still collectable in a mailbox,
 * lists them as reward entries and collects them when popped. Init(Mailbox) sums the amounts,
 * counts matching attachments, fills the NUM_OFFERS placeholder in the localized text and passes
 * both to Init(string, items), which rebuilds the grid. Show reruns the scan from mailbox_ and
 * pops at once when nothing is found. The player property must be set first, since
 * canCollectAttachment looks mail up in player.mailbox.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MailSystem;
using UnityEngine;
using UnityCommon;
using Game;
using Game.Shared;
using Singleton = UnityCommon.Singleton;

public class TapjoyNotificationScript : MenuScript
{	
	public delegate void NotificationDismissedDelegate(TapjoyNotificationScript sender);
	
	public struct OrderEntry
	{
		public EntityStatic entity;
		public long count; //play it safe with long
	};

	public UILabel notificationText_;
	public UIGrid grid;
	public GameObject recipeEntryPrefab;

	public event NotificationDismissedDelegate NotificationDismissed;
	
	private List<OrderEntry> items_;

	public PlayerState player { get; set; }
	public Mailbox mailbox_ { get; set; }

	public List<OrderEntry> Items { get { return items_; } }
	
	public override void Init()
	{
		base.Init();
		
		// Every overload calls this, so items_ is reset to an empty list before being filled.
		items_ = new List<OrderEntry>();
	}

	public void Init(Mailbox mailbox)
	{
		Init();

		mailbox_ = mailbox;

		List<OrderEntry> items = new List<OrderEntry>();

		int diamondsTotal = 0;
        int coinsTotal = 0;
		// Counts attachments, not mails: one mail with both a diamond and a coin attachment adds
		// two.
		int tapjoyMailsQ = 0;

		foreach (Mail mail in mailbox.mail)
		{	
			foreach (KeyValuePair<string, Attachment> attachPair in mail.attachments)
			{
				string aid = attachPair.Key;

				Attachment attach = attachPair.Value;
				
				if (canCollectAttachment(mail.id, aid))
				{
					// Only diamond and coin attachments count; other item types are ignored here
					// and in collectTapjoyReward.
					if (attach.dbId == GameServerStateBase.DiamondsID() || attach.dbId == GameServerStateBase.CoinsID())
					{
						tapjoyMailsQ++;
						if (attach.dbId == GameServerStateBase.DiamondsID())
						{
							diamondsTotal += attach.uncollected;
						}
						else if (attach.dbId == GameServerStateBase.CoinsID())
						{
							coinsTotal += attach.uncollected;
						}
					}
				}
			}
		}
		
		// Diamonds are added before coins, and a zero total adds no entry, so the list holds zero,
		// one or two items.
		if (diamondsTotal > 0)
		{
			EntityStatic entity = GameServerState.Instance.getStaticData().getItemByID(GameServerStateBase.DiamondsID());
			
			var order = new OrderEntry();
			order.entity = entity;
			order.count = diamondsTotal;
			            
            items.Add(order);
        }

		if (coinsTotal > 0)
		{
			OrderEntry order = new OrderEntry();

			EntityStatic entity = GameServerState.Instance.getStaticData().getItemByID(GameServerStateBase.CoinsID());
			
			order = new OrderEntry();
			order.entity = entity;
			order.count = coinsTotal;
			
			items.Add(order);
		}

		string notificationString = Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("TAPJOY_REWARD_NOTIFICATION");

		// Each {NUM_OFFERS} in the localized text becomes the attachment count, so a count of 2
		// puts "2" in its place.
		Regex regex = new Regex(@"{NUM_OFFERS}");
		notificationString = regex.Replace(notificationString, tapjoyMailsQ.ToString());

        Init(notificationString, items);
    }
	
	public void Init(string notificationText, List<OrderEntry> items)
	{
		Init();
		
		items_ = items;
		notificationText_.text = notificationText;

        grid.Reposition();

        // Clean up any widgets from previous notifications
        for (int c = grid.transform.childCount - 1; c >= 0; c--)
        {
            DestroyImmediate(grid.transform.GetChild(c).gameObject);
        }

        int itemEntriesCreated = items.Count;
		for(int i = 0; i < itemEntriesCreated; i++)
		{
			GameObject obj = NGUITools.AddChild(grid.gameObject, recipeEntryPrefab);
			
			TapjoyRewardEntry entry = obj.GetComponent<TapjoyRewardEntry>();
			// The third argument tells each entry whether more than one reward is listed.
			entry.Init(items[i].entity, items[i].count, (items.Count > 1));

		    var depthableWidgets = entry.GetComponentsInChildren<UIWidget>();
            foreach (var widget in depthableWidgets)
	        {
	            // Raises every widget in the entry by 60 depth levels over the prefab's own
	            // values.
	            widget.depth += 60;
	        }
		}
        grid.Reposition();
    }

    public void SetText(string text)
    {
        notificationText_.text = text;
    }

    public override void Show()
    {
        if (mailbox_ != null)
        {
            Init(mailbox_); //Get all mail

            // An empty scan hides and pops at once, and that Pop still runs collectTapjoyReward.
            if (items_.Count == 0)
            {
                base.Hide();
                Pop();
            }
            else
            {
                base.Show();
            }
        }
        else
        {
            base.Hide();
        }
    }

    public override void Pop()
	{
		base.Pop();

		collectTapjoyReward();

		TransitionComplete();
	}
	
	public void PopNotification()
	{
		UIManager.Instance.PopMenu();
	}

	private void collectTapjoyReward()
    {
		// Runs only on the front end when the mailbox is set and holds mail.
		if ( GameServerStateBase.isForFrontEnd && mailbox_ != null && ((mailbox_ != null) && mailbox_.numMail() != 0) )
		{
			bool collected = false;

			foreach (Mail mail in mailbox_.mail)
			{
				foreach (KeyValuePair<string, Attachment> attachPair in mail.attachments)
				{
					string aid = attachPair.Key;

					Attachment attach = attachPair.Value;
					
					if (canCollectAttachment(mail.id, aid))
					{
						if (attach.dbId == GameServerStateBase.DiamondsID() || attach.dbId == GameServerStateBase.CoinsID())
						{
							// Builds one collect command per attachment for the current island's
							// database id.
							Game.Shared.Command.GameMailCollect cmd = GameServerState.Instance.collectMailItem(mail.id, aid, 0, -1, -1, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), false);
					
							Game.Shared.Command.ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(cmd);
					
							// INVALID_LOCATION and INVALID_ISLAND still go on to execute. Any
							// other code that is not VALID shows an ERROR_ notification with an
							// error sound and skips that attachment.
							if (code != Game.Shared.Command.ServerCommand.ValidationCode.VALID
									&& code != Game.Shared.Command.ServerCommand.ValidationCode.INVALID_LOCATION
									&& code != Game.Shared.Command.ServerCommand.ValidationCode.INVALID_ISLAND)
							{
								UIManager.Instance.DisplayNotification("ERROR_" + code.ToString());
								AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
					
								continue;
							}
					
							GameServerState.Instance.commandExecute(cmd);

							collected = true;
						}
					}
				}
			}

			// The UI is synced once after the loop, and only if at least one command ran.
			if (collected)
				GameStateManager.Instance.SyncUI(true, null);
		}
    }

	private bool canCollectAttachment(string mid, string aid)
	{
		// Indexes player.mailbox by mail id, so player must be set and must hold that mail.
		Mail mail = player.mailbox[mid];
		
		return mail.canCollectAttachment(aid);
	}
}
