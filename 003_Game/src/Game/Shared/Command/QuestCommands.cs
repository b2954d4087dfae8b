/*
 * Holds two server responses that deliver dynamically generated orders into the player's state.
 * ResponseOrderCreate carries one Quest plus the instanceId it belongs to and hands both to the
 * quest manager's addDynamicOrder. ResponseOrderCreation carries a SortedDictionary of quests
 * keyed by int and passes the whole set to registerDynamicQuests. Both put the quest data under
 * DATA_KEY, and ResponseOrderCreate declares no cost or reward.
 */
using System;
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command {
	class ResponseOrderCreate : ServerCommandResponse {
		public const int commandCode = 1408;
		public int instanceId;

		public ResponseOrderCreate() : base() {
		}

		public ResponseOrderCreate(Quest quest, int instanceId, ServerTime when) : base(when) {
			this.quest = quest;
			this.instanceId = instanceId;
		}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "order_create_response";
		}

		public Quest quest { get; private set; }

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(DATA_KEY, quest.toJson());
			json.add(INSTANCE_ID_KEY, instanceId);
			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			// The quest is rebuilt from its JSON through Quest.Create, so the order's data comes
			// entirely from the payload that buildJson wrote.
			quest = Quest.Create(-1, json.getJsonObject(DATA_KEY), false);
			instanceId = json.getInt(INSTANCE_ID_KEY);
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
			GameServerState.debugPrintCommand("entity #{0} order regenerating at time: {1}", instanceId, when.getLong());
			GameServerState.Instance.getQuestManager().addDynamicOrder(player, quest, instanceId);
		}
	}

	public class ResponseOrderCreation : ServerCommandResponse {
		public const int commandCode = 1411;

        public ResponseOrderCreation(ServerTime when, SortedDictionary<int, Quest> quests) : base(when) {
			this.quests = quests;
		}

		public ResponseOrderCreation() : base() {
			// Starts with an empty dictionary so quests is not null before fromJson replaces it.
			this.quests = new SortedDictionary<int, Quest>();
		}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "response_order_creation";
		}

		public SortedDictionary<int, Quest> quests {get; set;}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(DATA_KEY, QuestBase.dictToJson(quests));
			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			// The number under DATA_FORMAT_KEY tells QuestBase.jsonToDict how to parse the array,
			// and the result replaces the dictionary set by the constructor.
			this.quests = QuestBase.jsonToDict(json.getInt(DATA_FORMAT_KEY), json.getJsonArray(DATA_KEY));
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("response order creation for {0} quests at time: {1}", quests.Count, when.getLong());
			// The whole set, with its keys, is registered in one call.
			GameServerState.Instance.registerDynamicQuests(player, this.quests);
		}
	}
}
