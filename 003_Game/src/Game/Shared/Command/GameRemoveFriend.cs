/*
 * Removes a friend by code as command 402. checkValidity requires a non-empty code that is a key
 * in the player's friend list. internalProcess records that Friend in metrics, then removes it.
 */
using System;
using javax.json;

namespace Game.Shared.Command
{
		public class GameRemoveFriend : UnauthenticatedServerCommand
		{
		public const int commandCode = 402;

		protected string friendCode;

		
		public GameRemoveFriend(ServerTime when, string friendUserId) : base(when)
		{
			// The argument named friendUserId is stored and sent as the friend code.
			this.friendCode = friendUserId;
		}

		public GameRemoveFriend() {}
		
		public override int commandType()
		{
			return commandCode;
		}
		
		public override string commandName()
		{
			return "friend_remove";
		}
		
		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder b = base.buildJson ();
			b.add(FRIEND_CODE_KEY, friendCode);
			return b;
		}
		
		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			friendCode = json.getString(FRIEND_CODE_KEY);
		}
		
		protected override ServerCommand.ValidationCode checkValidity (PlayerState player)
		{
			if (System.String.IsNullOrEmpty (friendCode)) {
				return ValidationCode.INVALID_FRIEND_CODE;
			}
			
			if (!player.getFriendList ().ContainsKey (friendCode)) {
				return ValidationCode.FRIEND_NOT_FOUND;
			}
			
			return ValidationCode.SUCCESS;
		}

		public override void internalProcess (PlayerState player, MetricsData additionalMetricsData)
		{
			// Checked again so that a code missing at processing time is skipped rather than
			// indexing a missing key.
			if (player.getFriendList ().ContainsKey (friendCode)) {
				Friend removed = player.getFriendList () [friendCode];
				// Read before removeFriend, so the metrics still get the removed record.
				additionalMetricsData.add (FRIEND_CODE_KEY, removed);
				player.removeFriend (friendCode);
			}
		}
	}

}
