/*
 * Replaces the player's whole friend list as command 405. The map is written as a JSON array under
 * FRIEND_LIST_KEY and read back into a map keyed by user id. internalProcess then passes that same
 * map to the player and to the game state's last viewed list.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
	public class ResponseGetFriends : ServerCommandResponse
	{
		public const int commandCode = 405;

		protected  SortedDictionary<string, Friend> friendMap = new SortedDictionary<string, Friend>();
		
		public ResponseGetFriends ()
		{
		}
		
		public ResponseGetFriends (SortedDictionary<string, Friend> friendMap, ServerTime when) : base(when)
		{
			this.friendMap = friendMap;
		}
		
		public override int commandType()
		{
			return commandCode;
		}

		public override string commandName()
		{
			return "friend_get_response";
		}
		
		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder b = base.buildJson ();

			JsonArrayBuilder friendListJSON = GameServerStateBase.getJsonFactory().createArrayBuilder();
			// SortedDictionary enumerates by key, so the array comes out in sorted key order.
			foreach (Friend f in friendMap.Values) {
				friendListJSON.add( f.toJson() );
			}
			b.add (FRIEND_LIST_KEY, friendListJSON);
			return b;
		}
		
		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);

			JsonArray friendListJSON = json.getJsonArray (FRIEND_LIST_KEY);
			
			for (int i = 0; i < friendListJSON.size (); i++) {
				Friend newFriend = new Friend (friendListJSON.getJsonObject (i));
				// Add throws ArgumentException when two entries share a user id. The map is not
				// cleared first, so parsed entries merge with any already present.
				friendMap.Add (newFriend.getUserId (), newFriend);
			}
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			player.setFriends (friendMap);
			GameServerState.Instance.internalSetLastViewedFriendsList( friendMap );
		}
	}
}
