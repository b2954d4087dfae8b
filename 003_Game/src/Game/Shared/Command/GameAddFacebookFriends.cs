/*
 * Carries a string of friend ids under FRIEND_LIST_KEY as command 410 and checks only that the
 * string is present. internalProcess changes no player state; the friend list is changed where
 * ResponseAddFacebookFriends.internalProcess adds friends.
 */
using javax.json;

namespace Game.Shared.Command
{
	public class GameAddFacebookFriends : UnauthenticatedServerCommand
	{
		public const int commandCode = 410;

		protected string facebook_ids;
		
		public GameAddFacebookFriends(ServerTime when, string facebook_ids) : base(when)
		{
			this.facebook_ids = facebook_ids;
		}

		public GameAddFacebookFriends() {}
		
		public override int commandType()
		{
			return commandCode;
		}

		public override string commandName()
		{
			return "facebook_friends_add";
		}
		
		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder b = base.buildJson ();
			b.add(FRIEND_LIST_KEY, facebook_ids);
			return b;
		}
		
		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			// getString reads the value as one JSON string, so all ids travel as a single string
			// rather than as an array.
			facebook_ids = json.getString(FRIEND_LIST_KEY);
		}
		
		protected override ServerCommand.ValidationCode checkValidity (PlayerState player)
		{
			// A null string is rejected, but an empty string still passes with SUCCESS.
			if (facebook_ids == null) {
				return ValidationCode.UNKNOWN_FAILURE;
			}
			return ValidationCode.SUCCESS;
		}

		public override void internalProcess (PlayerState player, MetricsData additionalMetricsData)
		{
		}
	}

}
