/*
 * Requests the friend list as command 404 with no payload and always validates; processing does
 * nothing, and the list is applied by ResponseGetFriends.internalProcess.
 */
namespace Game.Shared.Command
{
	public class GameGetFriends : UnauthenticatedServerCommand
	{
		public const int commandCode = 404;

		public GameGetFriends (ServerTime when) : base(when)
		{

		}

		public GameGetFriends() {}
		
		public override int commandType()
		{
			return commandCode;
		}
		
		public override string commandName()
		{
			return "friend_get";
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{} //do Nothing

		protected override ServerCommand.ValidationCode checkValidity (PlayerState player)
		{
			return ValidationCode.SUCCESS;
		}
	}

}
