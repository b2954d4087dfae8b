/*
 * Client friend record loadable from JSON; makeFake copies a player's own details into a friend
 * with an empty game center id and a display name built from the friend code.
 */
using javax.json;
using System;

namespace Game
{
	public class Friend : Game.Shared.FriendBase
	{
		protected Friend() : base() {}

		public Friend(JsonObject json) : base(json) {}

		public static Friend makeFake(PlayerState player)
		{
			return new Friend() { userId = player.getUserId(), friendCode = player.getFriendCode(), 
				facebookId = player.getFacebookId(), gamecenterId = String.Empty, displayName = "Jim_" + player.getFriendCode(),
				displayImage = player.getDisplayImage(), level = player.getLevel(), displayMessage = player.getDisplayMessage()
			};
		}
	}
}
