/*
 * Sends a player's whole token box as JSON under DATA_KEY as a server response. buildJson
 * serializes the box, and fromJson rebuilds a new TokenBox from that object with -1 as its first
 * argument. Processing changes no player state and only logs the number of tokens.
 */
using System;
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
using TokenBox = global::MailSystem.TokenBox;

	public class ResponseTokensUpdate : ServerCommandResponse {
		public const int commandCode = 323;

		protected TokenBox tokenBox;

		public ResponseTokensUpdate(ServerTime when, TokenBox tokenBox) : base(when) {
			this.tokenBox = tokenBox;
		}

		public ResponseTokensUpdate() : base() {}

		public override int commandType() {
			return commandCode;
		}

		/// <summary>
		/// Returns the same name as GameTokensCollect, although the command code differs.
		/// </summary>
		public override String commandName() {
			return "tokens_collect";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();

			json.add(DATA_KEY, tokenBox.toJson());

			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);

			tokenBox = new TokenBox(-1, json.getJsonObject(DATA_KEY));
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
			ResponseTokensUpdate command = this;
			GameServerState.debugPrintCommand("token udpate with {0} tokens at time: {1}", command.tokenBox.getTokenDictionary().Count, command.when.getLong());
		}
	}
}
