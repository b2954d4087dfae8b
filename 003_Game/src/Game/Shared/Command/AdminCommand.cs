/*
 * Shared base for the admin commands. It adds an integer error code that starts at SUCCESS (0) and
 * is written to and read from the command JSON under "error", and it maps some codes to readable
 * messages. Subclasses such as AdminAddNote call base.buildJson and base.fromJson first and then
 * add their own keys.
 */
using javax.json;

namespace Game.Shared.Command
{
    public abstract class AdminCommand : ServerCommand
    {
        protected const string STATUS_KEY = "status";
        protected const string ERROR_KEY = "error";

        /// <summary>
        /// Failure codes run from 9000 to 9008 and are stored in the error property, where SUCCESS
        /// (0) means no error.
        /// </summary>
        public const int ERROR_UNABLE_TO_LOAD_PLAYER = 9000;
        public const int ERROR_PLAYER_IS_BUSY = 9001;
        public const int ERROR_PLAYER_IS_ONLINE = 9002;
        public const int ERROR_MISSING_LOCK = 9003;
        public const int ERROR_SWAPPING_ACCOUNTS = 9004;
        public const int ERROR_ADDING_NOTE = 9005;
        public const int ERROR_GETTING_NOTES = 9006;
        public const int ERROR_SAVING_PRESET = 9007;
        public const int ERROR_DELETING_PRESET = 9008;
        public const int SUCCESS = 0;

        public enum PlayerStatus
        {
            OFFLINE, ONLINE, LOCKED, BANNED, BUSY, UNKNOWN
        }

        public int error { get; set; }

        public AdminCommand()
        {
            error = SUCCESS;
        }

        public AdminCommand(ServerTime when)
            : base(when)
        {
            error = SUCCESS;
        }

        /// <summary>
        /// The default validity result is UNKNOWN_FAILURE. Query commands such as AdminFindAccounts
        /// override this to return SUCCESS.
        /// </summary>
        protected override ValidationCode checkValidity(PlayerState player)
        {
            return ValidationCode.UNKNOWN_FAILURE;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            // error is read only when the key is present, so JSON without it keeps the SUCCESS
            // value set by the constructor.
            if (json.containsKey(ERROR_KEY))
                error = json.getInt(ERROR_KEY);
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder commandData = base.buildJson();
            commandData.add(ERROR_KEY, error);
            return commandData;
        }

        /// <summary>
        /// Maps the given code, not the error property, to a message. Only codes 9000 through 9003
        /// have their own text. Any other value, for example 9004 or SUCCESS, returns "Invalid
        /// error code".
        /// </summary>
        public string getErrorMessage(int errorCode)
        {
            string errorMessage = string.Empty;
            switch (errorCode)
            {
                case ERROR_UNABLE_TO_LOAD_PLAYER:
                    errorMessage = "Unable to load the player.";
                    break;
                case ERROR_PLAYER_IS_BUSY:
                    errorMessage = "The account is already locked.";
                    break;
                case ERROR_PLAYER_IS_ONLINE:
                    errorMessage = "The player is currently online.";
                    break;
                case ERROR_MISSING_LOCK:
                    errorMessage = "The account is not locked.";
                    break;
                default:
                    errorMessage = "Invalid error code";
                    break;
            }
            return errorMessage;
        }


    }
}
