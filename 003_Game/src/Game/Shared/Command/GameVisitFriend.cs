/*
 * Asks to visit a friend's island as command 406. It carries an optional friend id and an island
 * id, rejects visits to oneself and unknown islands, and changes no state when processed.
 */
using System;
using javax.json;

namespace Game.Shared.Command
{
	public class GameVisitFriend : UnauthenticatedServerCommand
	{
		public const int commandCode = 406;
		
		protected string friendUserId;
		protected int islandId;
		
		public GameVisitFriend(ServerTime when, string friendUserId, int islandId) : base(when)
		{
			this.friendUserId = friendUserId;
			this.islandId = islandId;
		}

		public GameVisitFriend() {}
		
		public override int commandType()
		{
			return commandCode;
		}
		
		public override string commandName()
		{
			return "friend_visit";
		}
		
		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder b = base.buildJson ();
			// A null friend id is left out of the JSON, and fromJson leaves the field unset when
			// the key is absent.
			if (friendUserId != null) {
				b.add (FRIEND_CODE_KEY, friendUserId);
			}
			b.add (ISLAND_ID_KEY, islandId);
			return b;
		}
		
		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			if(json.containsKey(FRIEND_CODE_KEY)) {
				friendUserId = json.getString(FRIEND_CODE_KEY);
			}
			if(json.containsKey(ISLAND_ID_KEY)) {
				islandId = json.getInt(ISLAND_ID_KEY);
			}
		}
		
		protected override ServerCommand.ValidationCode checkValidity (PlayerState player)
		{
			// Equals returns false for a null friend id, so a command with no friend id passes
			// this check.
			if(player.getUserId().Equals(friendUserId)) {
				return ValidationCode.INVALID_FRIEND_CODE;
			}
			// The absolute value is looked up, so -3 and 3 both validate against static island 3.
			if(GameServerState.Instance.getStaticData().island (Math.Abs(islandId)) == null) {
				return ValidationCode.INVALID_ISLAND;
			}
			return ValidationCode.SUCCESS;
		}

		public override void internalProcess (PlayerState player, MetricsData additionalMetricsData)
		{

		}
	}
}
