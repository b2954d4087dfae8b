/*
 * Carries a newly created spinner board to the player in reply to a new-board request. The board
 * is serialized with toJson and rebuilt from the format number, if one is present. Processing
 * registers the board as active and fires a STARCHART_ACQUIRED quest event for its static id.
 */
using javax.json;

namespace Game.Shared.Command
{
    /// <summary>
    /// response to "bonus_new_board" command
    /// </summary>
    public class ResponseBonusNewBoard : ServerCommandResponse
    {
        /// <summary>
        /// Hides the base command code; commandType returns this value.
        /// </summary>
        public new const int commandCode = 1134;

        /// <summary>
        /// Stays 0 unless fromJson reads a value, because the constructor that takes a board never
        /// sets it.
        /// </summary>
        private int dataFormat;
        private SpinnerBoardProgress newBoard;

        public ResponseBonusNewBoard(ServerTime when, SpinnerBoardProgress board) : base(when)
        {
            newBoard = board;
        }

        public ResponseBonusNewBoard() { }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "bonus_new_Board_response";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            // A format of 0 is left out of the JSON, and fromJson keeps its 0 when the key is
            // missing.
            if (dataFormat != 0)
                builder.add(DATA_FORMAT_KEY, dataFormat);

            builder.add(BONUS_BOARD_KEY, newBoard.toJson());
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            if (json.containsKey(DATA_FORMAT_KEY))
            {
                dataFormat = json.getInt(DATA_FORMAT_KEY);
            }
            // The board is rebuilt with the format read above, so both must be parsed in this
            // order.
            newBoard = new SpinnerBoardProgress(dataFormat, json.getJsonObject(BONUS_BOARD_KEY));
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("bonusNewBoard response for ID# {0} at time: {1}", newBoard.getStaticData().getDatabaseID(), when.getLong());
            // The board is registered before the quest event fires.
            player.registerActiveBoard(newBoard);
            GameServerState.Instance.getQuestManager().triggerEvent(player, when,
                new QuestEvent(QuestEventName.STARCHART_ACQUIRED, newBoard.getStaticData().getDatabaseID()));
        }
    }
}
