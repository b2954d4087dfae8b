/*
 * Base class for server responses; the sealed checkValidity makes every subclass report
 * IS_RESPONSE instead of running command validation.
 */
using javax.json;

namespace Game.Shared.Command
{
    public abstract class ServerCommandResponse : UnauthenticatedServerCommand
    {
        public ServerCommandResponse()
            : base()
        {
        }

        public ServerCommandResponse(ServerTime when)
            : base(when)
        {
        }

        protected sealed override ValidationCode checkValidity(PlayerState player)
        {
            return ValidationCode.IS_RESPONSE;
        }
    }
}
