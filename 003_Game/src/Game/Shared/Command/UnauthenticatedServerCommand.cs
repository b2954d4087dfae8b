/*
 * Abstract ServerCommand base that adds only pass-through constructors.
 */
using javax.json;

namespace Game.Shared.Command
{
	public abstract class UnauthenticatedServerCommand : ServerCommand {

		public UnauthenticatedServerCommand() {
		}

		public UnauthenticatedServerCommand(ServerTime when) : base(when) {
		}

	}
}
