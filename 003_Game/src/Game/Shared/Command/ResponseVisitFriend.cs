/*
 * Returns a friend's visit state, the island id and a result code as command 407. buildJson(bool)
 * serves two paths: the wire form includes the friend's visit JSON, while toMetrics drops it and
 * keeps only the island and result. Processing fires the visit quest on success and logs the
 * friend's info when a friend is present.
 */
using javax.json;

namespace Game.Shared.Command
{
	public class ResponseVisitFriend : ServerCommandResponse
	{
		public const int commandCode = 407;
		public const string FRIEND_RESULT_KEY = "friend_visit_result";
		/// <summary>
		/// The result field starts at RESULT_SUCCESS (0), so an instance built with either
		/// constructor counts as a success until setResult is called.
		/// </summary>
		public const int RESULT_SUCCESS = 0;
		public const int RESULT_ERROR = 1;
		public const int RESULT_VERSION_FAILURE = 2;
		public const int RESULT_NOT_AVAILABLE = 3;

		protected PlayerState friend;
		protected int islandId;
		protected int result;

		public ResponseVisitFriend ()
		{
		}
		
		public ResponseVisitFriend (PlayerState friend, int islandId, ServerTime when) : base(when)
		{
			this.friend = friend;
			this.islandId = islandId;
		}

		public override int commandType()
		{
			return commandCode;
		}
		
		public override string commandName()
		{
			return "friend_visit_response";
		}

		protected JsonObjectBuilder buildJson(bool metric)
		{
			JsonObjectBuilder b = base.buildJson ();
			if (!metric && this.friend != null) {
				b.add(FRIEND_STATE_KEY, this.friend.toVisitJson());
			}
			b.add (ISLAND_ID_KEY, this.islandId);
			b.add (FRIEND_RESULT_KEY, this.result);
			return b;
		}
		
		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder b = buildJson (false);
			return b;
		}

		public override JsonObject toMetrics()
		{
			JsonObjectBuilder b = buildJson (true);
			return b.build ();
		}

		public void setFriend(PlayerState friend)
		{
			this.friend = friend;
		}
		
		public void setIslandId(int islandId)
		{
			this.islandId = islandId;
		}

		public void setResult(int value)
		{
			this.result = value;
		}

		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			if (json.containsKey(FRIEND_STATE_KEY)) {
				// The friend state is parsed using the client version held by the game state.
				friend = new PlayerState (GameServerState.Instance.getClientVersion (), json.getJsonObject(FRIEND_STATE_KEY));
			}
			// ISLAND_ID_KEY is read unconditionally, while the friend and result keys are
			// optional.
			islandId = json.getInt (ISLAND_ID_KEY);
			if (json.containsKey (FRIEND_RESULT_KEY)) {
				result = json.getInt (FRIEND_RESULT_KEY);
			} else result = 0; //older messages are always success
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			// The visit quest fires only when the visit succeeded.
			if (this.result == RESULT_SUCCESS) {
				GameServerState.Instance.getQuestManager().triggerEvent(player, when,
				                                              new QuestEvent(QuestEventName.VISIT_ISLAND, 0));
			}

			if (this.friend != null) {
				// Logged whenever a friend is present, whether or not the visit succeeded;
				// toJson(false) gives the info form used here.
				additionalMetricsData.add("friend_info", friend.getInfo().toJson(false));
			}
		}
	}

}
