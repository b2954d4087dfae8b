/*
 * Breaks the piggybank: it spends one hammer item and a stated amount of piggybank coins to get
 * diamonds, then refills the bank. checkValidity requires the player to hold at least that many
 * coins, the amount to exceed DIVISOR, and the claim item to be the configured hammer with at
 * least one held. reward converts coins to diamonds, and internalProcess applies removals, reward
 * and refill in that order, mirroring each change on the HUD when running on the front end.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;

namespace Game.Shared.Command
{
	public class GamePiggybankCollect : UnauthenticatedServerCommand
	{
		public const int commandCode = 1135;
        protected int claimItemId;
        protected long count;
		protected string mailId;

        /// <summary>
        /// Coins per diamond in reward. An amount of exactly DIVISOR or less fails validation, so a
        /// valid collect yields at least one diamond before the offer modifier.
        /// </summary>
        private const int DIVISOR = 1000000;

		public GamePiggybankCollect(ServerTime when, int claimItemId, long count, string mailId)
			: base(when)
		{
			this.claimItemId = claimItemId;
            this.count = count;
			this.mailId = mailId;
		}

		public GamePiggybankCollect()
			: base()
		{
		}

		public override int commandType()
		{
			return GamePiggybankCollect.commandCode;
		}

		public override string commandName()
		{
			return "piggybank_collect";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder objectBuilder = base.buildJson();
			objectBuilder.add(STATIC_ID_KEY, this.claimItemId);
            objectBuilder.add(COUNT_KEY, this.count);
			if(!string.IsNullOrEmpty(this.mailId))
			{
				objectBuilder.add("mail", this.mailId);
			}
			return objectBuilder;
		}

		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			if (player.getInventory().count(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID()) < count || count <= DIVISOR)
			{
                return ServerCommand.ValidationCode.INVALID_COST_LIST;
			}

			if (claimItemId != GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankHammer().getDatabaseID())
			{
				return ServerCommand.ValidationCode.COST_MISMATCH;
			}

            if (player.getInventory().count(claimItemId) < 1)
			{
				return ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY;
			}

			return ServerCommand.ValidationCode.SUCCESS;
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			this.claimItemId = json.getInt(STATIC_ID_KEY);
            // Count is read through the JSON number as a long, matching the field's type, unlike
            // the int reads of the other fields.
            this.count = json.getJsonNumber(COUNT_KEY).longValue();
			if(json.containsKey("mail"))
			{
				this.mailId = json.getString("mail");
			}
		}

		public override System.Collections.Generic.IList<InventoryEntity> reward(PlayerState player)
		{
			List<InventoryEntity> ret = new List<InventoryEntity>();
            // Integer division drops the remainder: 2,500,000 coins give 2 diamonds, which are
            // then adjusted by the offer's applyModDiamondUp.
            int diamonds = (int)(this.count / DIVISOR);
            ret.Add(new InventoryEntity(GameServerStateBase.DiamondsID(), offer.applyModDiamondUp(diamonds)));
			return ret;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			player.addItem(PlayerStateBase.InventoryType.Default, claimItemId, -1);

			int coinID = GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID();
			// The full stated coin amount is taken, including any remainder that did not convert
			// to diamonds.
			player.addItem(PlayerStateBase.InventoryType.Default, coinID, -count);

			if (GameServerStateBase.isForFrontEnd && UIManager.Exists)
			{
				UIManager.Instance.hud.ItemRemoved(new InventoryEntity(coinID, -count));
			}

			IList<InventoryEntity> rewardList = reward(player);
			for(int i = 0; i < rewardList.Count; ++i)
			{
				player.addItem(PlayerStateBase.InventoryType.Default, rewardList[i]);

				if (GameServerStateBase.isForFrontEnd && UIManager.Exists)
				{
					UIManager.Instance.hud.ItemGained(null, rewardList[i]);
				}
			}

			// Refill the piggy bank
			player.addItem(PlayerStateBase.InventoryType.Default, coinID, GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankRefill());

			// The refill is reported to the HUD only under the same front-end checks as the other
			// changes, using the same refill amount just added.
			if (GameServerStateBase.isForFrontEnd && UIManager.Exists)
			{
				UIManager.Instance.hud.ItemGained(null, new InventoryEntity(coinID, GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankRefill()));
			}
		}
	}
}
