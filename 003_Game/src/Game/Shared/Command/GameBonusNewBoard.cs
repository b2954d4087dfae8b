/*
 * Requests a new spinner board by static board id. Validation only checks that a non-zero id names
 * a known spinner board. Processing only logs and changes no player state. ResponseBonusNewBoard
 * is the class whose processing registers a board with the player.
 */
using javax.json;

namespace Game.Shared.Command
{
    /// <summary>
    /// Command to request a new spinner board 
    /// </summary>
    public class GameBonusNewBoard : UnauthenticatedServerCommand
    {
        /// <summary>
        /// Hides the base command code; commandType returns this value.
        /// </summary>
        public new const int commandCode = 1133;

        /// <summary>
        /// Sent and read under STATIC_ID_KEY.
        /// </summary>
        protected int databaseId;

        public GameBonusNewBoard(ServerTime when, int databaseId) : base(when)
        {
            this.databaseId = databaseId;
        }

        public GameBonusNewBoard() { }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "bonus_new_Board";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(STATIC_ID_KEY, databaseId);
            return builder;
        }

        /// <summary>
        /// verify that the command is valid for the current player
        /// </summary>
        /// <param name="player">player</param>
        /// <returns>a response code</returns>
        protected override ValidationCode checkValidity(PlayerState player)
        {
            // An id of 0 skips the lookup and always passes validation.
            if (databaseId != 0)
            {
                SpinnerBoardStatic sbs = GameServerState.Instance.getStaticData().spinnerBoard(databaseId);
                if (sbs == null)
                {
                    return ValidationCode.INCORRECT_OBJECT_TYPE;
                }
            }
            return ValidationCode.SUCCESS;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);

            databaseId = json.getInt(STATIC_ID_KEY);
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("bonusNewBoard of staticID# {0} at time: {1}", databaseId, when.getLong());
        }
    }
}
