/*
 * Carries one optional Friend record under DATA_KEY as command 401. It adds that friend to the
 * player's list when the friend's code is not yet a key.
 */
using javax.json;

namespace Game.Shared.Command
{
	public class ResponseAddFriend : ServerCommandResponse
	{
		public const int commandCode = 401;

		protected Friend friend;

		public ResponseAddFriend ()
		{
		}

		public ResponseAddFriend (Friend friend, ServerTime when) : base(when)
		{
			this.friend = friend;
		}

		public override int commandType()
		{
			return commandCode;
		}
		
		public override string commandName()
		{
			return "friend_add_response";
		}
		
		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder b = base.buildJson ();
			if (friend != null) {
				b.add (DATA_KEY, friend.toJson ());
			}
			return b;
		}
		
		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			// Without DATA_KEY the friend stays null and processing does nothing.
			if(json.containsKey(DATA_KEY)) {
				friend = new Friend(json.getJsonObject (DATA_KEY));
			}
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			if (friend != null) {
				if (!player.getFriendList ().ContainsKey (friend.getFriendCode ())) {
					player.addFriend (friend);
				}
				
				// Logged even when the friend was already in the list and was not added again.
				additionalMetricsData.add (FRIEND_CODE_KEY, friend);
			}
		}
	}

}
