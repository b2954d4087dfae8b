/*
 * Turns one of the player's active orders into a help request on the player's market. It finds the
 * order's boat-feed goal and the XP in its rewards, builds a market listing from them and stores
 * it in boatRequests. checkValidity decides whether processing may go ahead. It requires an order
 * that exists, is active and has goals, a request count below the configured limit, and no
 * existing request under this instanceId. The command costs nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using javax.json;
using Debug = UnityEngine.Debug;

namespace Game.Shared.Command
{
	public class GameOrderRequestHelp : ServerEntityCommand
	{
		public const int commandCode = 1404;

		public GameOrderRequestHelp(ServerTime when, int instanceId) : base(when, instanceId)
		{
		}

		public GameOrderRequestHelp() : base()
		{
		}

		public override int commandType()
		{
			return commandCode;
		}

		public override string commandName()
		{
			return "order_help_request";
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameOrderRequestHelp thisComamnd = this;
			GameServerState.debugPrintCommand("asking for help for order#{0} at time: {1}", thisComamnd.instanceId
				, thisComamnd.when.getLong());
			Quest quest = GameOrderComplete.getQuest(this, player);
			// These stay zero when the order has no BOAT_FEED goal, so the listing then asks for
			// item 0 with count 0.
			int generalItem = 0;
			int generalItemCount = 0;
			int xp = 0;
			QuestGoal1 goals = quest.getStaticQuest().goals;

			QuestGoalBase goal_boat = null;
			if (goals.HasGoals)
			{
				// Every goal is scanned without breaking, so when several goals are BOAT_FEED, the
				// last one sets the requested item and count.
				for (int i=0; i<goals.Count; i++)
				{
					if (goals.get(i).eventName.Equals(QuestEventName.BOAT_FEED))
					{
						goal_boat = goals.get(i);
						InventoryEntity goal_item = new InventoryEntity((int)goal_boat.value, goal_boat.count.count);
						generalItem = goal_item.getDatabaseID();
						generalItemCount = (int)goal_item.getCount();
					}
				}
			}

			// All XP entries in the static rewards are summed; two XP rewards of 50 and 25 give
			// the listing an XP of 75.
			foreach (InventoryEntity entity in quest.getStaticQuest().rewards)
			{
				if (GameServerStateBase.isXP(entity))
				{
					xp += (int)entity.getCount();
				}
			}

			Market.MarketListing listing = new Market.MarketListing(instanceId, generalItem, generalItemCount, xp, 0);
			player.getMarket().boatRequests.Add(listing.marketSlot, listing);

			additionalMetricsData.add("order", quest);
		}
		protected override ValidationCode checkValidity(PlayerState player)
		{
			Quest quest = GameOrderComplete.getQuest(this, player);

			if(quest == null) {
				return ValidationCode.QUEST_INVALID;
			}
			if(!quest.timer.isActiveAt(when)) {
				return ValidationCode.QUEST_INACTIVE;
			}
			if(quest.getStaticQuest().goals == null) {
				return ValidationCode.QUEST_INVALID;
			}
			// The request is rejected once the count reaches the limit, so with a limit of 3 a
			// fourth request fails while three are listed.
			if (player.getMarket().boatRequests.Count >= GameServerState.Instance.getStaticData().getPlayerStaticState().airshipMaxHelpRequests) {
				return ValidationCode.LIMIT_EXCEEDED;
			}
			if (player.getMarket().boatRequests.ContainsKey(instanceId)) {
				return ValidationCode.QUEST_INVALID;
			}
			return ValidationCode.SUCCESS;
		}

		public override List<InventoryEntity> cost(PlayerState player)
		{
			return null;
		}

		public override int diamondCost(PlayerState player)
		{
			return 0;
		}
	}
}
