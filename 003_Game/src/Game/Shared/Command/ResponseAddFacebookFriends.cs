/*
 * Carries a list of Friend records as command 411 in a JSON array under DATA_KEY. internalProcess
 * adds each one to the player and logs the list to metrics when it is not empty.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
	public class ResponseAddFacebookFriends : ServerCommandResponse
	{
		public const int commandCode = 411;

		public List<Friend> friends;

		public ResponseAddFacebookFriends(List<Friend> friends, ServerTime when) : base(when)
		{
			this.friends = friends;
		}

		public ResponseAddFacebookFriends() {
			this.friends = new List<Friend>();
		}

		public override int commandType()
		{
			return commandCode;
		}
		
		public override string commandName()
		{
			return "facebook_friends_add_response";
		}
		
		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder b = base.buildJson ();
			JsonArrayBuilder friends_build = GameServerState.getJsonFactory().createArrayBuilder();
			// Each Friend serializes itself with toJson, in list order.
			for(int i = 0; i < friends.Count; i++) {
				friends_build.add(friends[i].toJson());
			}
			b.add (DATA_KEY, friends_build.build ());
			return b;
		}
		
		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			JsonArray array = json.getJsonArray (DATA_KEY);
			// A null list is replaced first. Existing entries are kept, so the entries parsed here
			// are appended after them.
			if(this.friends == null) {
				this.friends = new List<Friend>();
			}
			for(int i = 0; i < array.size(); i ++) {
				this.friends.Add( new Friend( array.getJsonObject(i)));
			}
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{ 	//if the client sent a list of players that were added (from the server tell us from the authentical) then do so.
			if (this.friends != null && this.friends.Count > 0) {
				for(int i = 0; i < this.friends.Count; i++) {
					// No membership check is made here, unlike ResponseAddFriend; duplicate
					// handling is left to player.addFriend.
					player.addFriend(this.friends[i]);
				}
				additionalMetricsData.addFriendList(FRIEND_LIST_KEY, friends);
			}
		}
	}
}
