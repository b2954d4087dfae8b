/*
 * Sets or clears the favorite flag on one friend as command 408. Validation matches
 * GameRemoveFriend: the code must be non-empty and a key in the friend list. internalProcess
 * changes the Friend object held in that list in place and logs it to metrics.
 */
using System;
using javax.json;

namespace Game.Shared.Command
{
	public class GameSetFavoriteFriend : UnauthenticatedServerCommand
	{
		public const int commandCode = 408;
		
		protected string friendCode;
		protected bool isFavorite;
		
		public GameSetFavoriteFriend(ServerTime when, string friendUserId, bool isFavorite) : base(when)
		{
			// As in GameRemoveFriend, the value named friendUserId is kept as the friend code.
			this.friendCode = friendUserId;
			this.isFavorite = isFavorite;
		}

		public GameSetFavoriteFriend() {}
		
		public override int commandType()
		{
			return commandCode;
		}
		
		public override string commandName()
		{
			return "friend_favourite";
		}
		
		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder b = base.buildJson ();
			b.add (FRIEND_CODE_KEY, friendCode);
			b.add(FRIEND_IS_FAVORITE_KEY, isFavorite);
			return b;
		}
		
		public override void fromJson (JsonObject json)
		{
			base.fromJson (json);
			friendCode = json.getString (FRIEND_CODE_KEY);
			isFavorite = json.getBoolean (FRIEND_IS_FAVORITE_KEY);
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
			// A code that is no longer in the list is skipped, so nothing is changed or logged.
			if (player.getFriendList ().ContainsKey (friendCode)) {
				Friend changed = player.getFriendList () [friendCode];
				// The flag is set on the stored object itself, so the list needs no reinsert.
				changed.setIsFavorite (isFavorite);
				additionalMetricsData.add(FRIEND_CODE_KEY, changed);
			}
		}
	}

}
