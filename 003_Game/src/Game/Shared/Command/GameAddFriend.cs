/*
 * Serializes a friend code as command 400 and validates it against the sender's own code;
 * processing leaves player state untouched, and a friend is added to the list in
 * ResponseAddFriend.internalProcess.
 */
using System;
using javax.json;

namespace Game.Shared.Command
{
	public class GameAddFriend : UnauthenticatedServerCommand
	{
		public const int commandCode = 400;
		
		protected string friendCode;
		
		public GameAddFriend(ServerTime when, string friendCode) : base(when)
		{
			this.friendCode = friendCode;
		}

		public GameAddFriend() {}
		
		public override int commandType()
		{
			return commandCode;
		}

		public override string commandName()
		{
			return "friend_add";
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
			// Null and empty codes fail first, so the self-comparison below never sees an empty
			// code.
			if (System.String.IsNullOrEmpty (friendCode)) {
				return ValidationCode.INVALID_FRIEND_CODE;
			}
			// C# string equality is ordinal and case-sensitive, so a code that differs from the
			// player's own only in case passes.
			if (friendCode == player.getFriendCode()) {
				return ValidationCode.CANT_ADD_SELF;
			}
			return ValidationCode.SUCCESS;
		}

		public override void internalProcess (PlayerState player, MetricsData additionalMetricsData)
		{
		}
	}
}
