/*
 * Collects the token rewards waiting in a player's token box up to a given time. The request is
 * valid only when some stored token has exactly the collectTime timestamp. Processing grants each
 * qualifying token's item and count, adds a time stamp for tokens whose static data carries one,
 * and deletes the collected tokens. It then records collectTime as the player's latest collection,
 * which becomes the lower bound for the next one.
 */
using System;
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
using TokenReward = global::MailSystem.Shared.TokenReward;

	public class GameTokensCollect : UnauthenticatedServerCommand {
		public const int commandCode = 322;

		/// <summary>
		/// Upper bound of this collection; it is also the value saved as the player's latest
		/// collected time.
		/// </summary>
		protected ServerTime collectTime;

		public GameTokensCollect(ServerTime when, ServerTime collectTime) : base(when) {
			this.collectTime = collectTime;
		}

		public GameTokensCollect() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override String commandName() {
			return "tokens_collect";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();

			collectTime.SaveToJson(COLLECT_TIME_KEY, json);

			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			collectTime = new ServerTime(COLLECT_TIME_KEY, json);
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			foreach (TokenReward token in player.tokenBox.tokens) {
				// Requires an exact match of the long timestamp values; a nearby time does not
				// count.
				if (collectTime.getLong() == token.timestamp.getLong()) {
					return ValidationCode.SUCCESS;
				}
			}
			return ValidationCode.UNKNOWN_FAILURE;
		}

		public override IList<InventoryEntity> reward(PlayerState player) {
			return null;
		}

		public override List<InventoryEntity> cost(PlayerState player) {
			return null;
		}

        public override int diamondCost(PlayerState player) {
            return 0;
        }

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameTokensCollect command = this;
			GameServerState.debugPrintCommand("collecting tokens: until {0} at time: {1}", command.collectTime.getLong(), command.when.getLong());

			List<InventoryEntity> collectedTokenRewards = new List<InventoryEntity>();
			List<TokenReward> toBeRemovedTokenRewards = new List<TokenReward>();
			foreach (TokenReward token in player.tokenBox.tokens) {
				// Selection uses the player's previous latestTokenCollected and collectTime as the
				// two bounds.
				if (token.timestamp.isAfterAUntilB(player.latestTokenCollected, collectTime)) {
					toBeRemovedTokenRewards.Add(token);
					collectedTokenRewards.Add(new InventoryEntity(token.entityId, token.count));
					TokenStatic token_static = GameServerState.Instance.getStaticData().token(token.entityId);
					// A token with no static definition, or with a timeStamp of zero, adds no time
					// stamp.
					if (token_static != null && token_static.timeStamp != 0) {
						player.getInventory().addTimeStamp(new TimeStampEntity(token_static.timeStamp, command.when));
					}
				}
			}

			// Deletion happens after the scan, so the token collection is not changed while it is
			// being enumerated; entries are keyed by the token's timestamp.
			foreach (TokenReward t in toBeRemovedTokenRewards) {
				player.tokenBox.getTokenDictionary().Remove(t.timestamp.getLong());
			}

			player.addItems(PlayerStateBase.InventoryType.Default, collectedTokenRewards);
			additionalMetricsData.addItemList("items", collectedTokenRewards);
			// Set last, after the items have been granted.
			player.setLatestTokenCollected(collectTime);
		}
	}
}
