/*
 * Tracks a player's progress on spinner boards: token position, last collected slot, board id, an
 * optional expiry and a dedicated RNG for dice rolls. The progress type round-trips through JSON,
 * and the header type holds daily-spin data and a dictionary of board progress keyed by each
 * board's static database id. Dice results come from the board's roll-value loot table.
 * peekSpinValue rolls on a copy of the RNG so the next result can be shown without consuming it,
 * while getSpinValue advances the stored RNG. A peek followed by a get therefore returns the same
 * items, as long as position and board do not change in between.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared
{
    public class SpinnerBoardProgressBase
    {
        protected const string SPINNER_RNG_KEY = "rng";
        protected const string POSITION_KEY = "position";
        protected const string LAST_COLLECTED_KEY = "lastCollected";
        protected const string ACTIVE_BOARD_KEY = "activeBoard";
        protected const string BOARD_EXPIRY_KEY = "expiry";

        protected int position;
        protected int lastCollected;
        protected int currentBoardId;
        protected RNG spinnerRng;
        /// <summary>
        /// The JSON constructor always sets this, either read or as InvalidTime. The other
        /// constructors leave it unset, so setBoardExpiry must be called before toJsonObjectBuilder
        /// or resetProgress.
        /// </summary>
        protected ServerTime boardExpiry;

        protected SpinnerBoardProgressBase()
        {
            currentBoardId = 0;
        }

        public SpinnerBoardProgressBase(RNG rng, int boardId)
        {
            currentBoardId = boardId;
            spinnerRng = rng;
        }

        /// <summary>
        /// RNG, position, last collected and board id are required keys. The expiry key is
        /// optional.
        /// </summary>
        public SpinnerBoardProgressBase(int dataFormat, JsonObject json)
        {
            spinnerRng = new RNG(json.getJsonObject(SPINNER_RNG_KEY));
            position = json.getInt(POSITION_KEY);
            lastCollected = json.getInt(LAST_COLLECTED_KEY);
            currentBoardId = json.getInt(ACTIVE_BOARD_KEY);
            if (json.containsKey(BOARD_EXPIRY_KEY))
            {
                boardExpiry = new ServerTime(BOARD_EXPIRY_KEY, json);
            }
            else
            {
                boardExpiry = ServerTime.InvalidTime();
            }
        }

        public JsonObject toJson()
        {
            return toJsonObjectBuilder().build();
        }
        protected virtual JsonObjectBuilder toJsonObjectBuilder()
        {
            JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();

            builder.add(SPINNER_RNG_KEY, spinnerRng.toJson());
            builder.add(POSITION_KEY, position);
            builder.add(LAST_COLLECTED_KEY, lastCollected);
            builder.add(ACTIVE_BOARD_KEY, currentBoardId);

            // The expiry is written only when valid, matching the constructor, which treats an
            // absent key as InvalidTime.
            if(boardExpiry.isValid())
            {
                boardExpiry.SaveToJson(BOARD_EXPIRY_KEY, builder);
            }

            return builder;
        }

        public void resetProgress(ServerTime when)
        {
            // Nothing changes when the expiry is invalid. Otherwise position and lastCollected
            // drop to 0 only when the expiry lies after when.
            if(getBoardExpiry().isValid())
            {
                if(getBoardExpiry().isAfter(when))
                {
                    position = 0;
                    lastCollected = 0;
                }
            }
        }

        public void advanceToken(int spinValue)
        {
            SpinnerBoardStatic boardStatic = getStaticData();

            // Clamped to the last slot: with boardLength 20, position 17 and spinValue 5, the sum
            // 22 becomes 19.
            position += spinValue;
            if (position > boardStatic.boardLength - 1)
            {
                position = boardStatic.boardLength - 1;
            }
        }

        protected List<LootBagItem> internalSpinValue(RNG rng)
        {
            SpinnerBoardStatic boardStatic = getStaticData();

            List<LootBagItem> output = new List<LootBagItem>();

            // On this path the rng argument is never used, so the stored RNG does not advance.
            if(getPosition() == 0 && GameServerState.Instance.getClientVersion() >= 10830)
            {
                // Freshly started boards take the roll values in table order instead of rolling them
                for(int a = 0; a < Command.GameBonusSpin.DiceToRoll; a++)
                {
                    // The modulo cycles through the table: a two-item table with three dice yields
                    // items 0, 1, 0.
                    output.Add(boardStatic.rollValues.getTableItems()[a % boardStatic.rollValues.getTableItems().Count]);
                }
            }
            else
            {
                for (int a = 0; a < Command.GameBonusSpin.DiceToRoll; a++)
                {
                    // Each die is a separate single-item draw from the loot table using the given
                    // RNG.
                    boardStatic.rollValues.appendItemList(rng, 1, output);
                }
            }

            return output;
        }

        public List<LootBagItem> peekSpinValue()
        {
            RNG rng = new RNG(spinnerRng);
            return internalSpinValue(rng);
        }

        public List<LootBagItem> getSpinValue()
        {
            return internalSpinValue(spinnerRng);
        }

        public int getPosition()
        {
            return position;
        }

        public int getLastCollected()
        {
            return lastCollected;
        }
        public void setLastCollected(int val)
        {
            lastCollected = val;
        }

        public SpinnerBoardStatic getStaticData()
        {
            // The board's static data is looked up from currentBoardId on every call instead of
            // being stored.
            return GameServerState.Instance.getStaticData().spinnerBoard(currentBoardId);
        }

        public ServerTime getBoardExpiry()
        {
            return boardExpiry;
        }

        public void setBoardExpiry(ServerTime val)
        {
            boardExpiry = val;
        }
    }

    public class SpinnerBoardProgressHeaderBase
    {
        protected const string LAST_DAILY_SPIN_KEY = "freeSpin";
        protected const string CONSECUTIVE_DAYS_KEY = "days";
        protected const string ACTIVE_BOARDS_KEY = "data";
        protected const string DAILY_BOARD_KEY = "dailyBoard";

        public ServerTime lastDailySpin;
        public int consecutiveDays;
        public int dailyBoardId;
        /// <summary>
        /// Keys come from each board's static database id. If the JSON holds two entries for the
        /// same board, Dictionary.Add throws ArgumentException.
        /// </summary>
        public Dictionary<int, SpinnerBoardProgress> spinnerBoardProgress = new Dictionary<int, SpinnerBoardProgress>();
        
        public SpinnerBoardProgressHeaderBase() {}
        /// <summary>
        /// freeSpin, days and dailyBoard are optional and default to InvalidTime, 0 and 0. The data
        /// array is required.
        /// </summary>
        public SpinnerBoardProgressHeaderBase(int dataFormat, JsonObject json)
        {
            if (json.containsKey(LAST_DAILY_SPIN_KEY))
            {
                lastDailySpin = new ServerTime(LAST_DAILY_SPIN_KEY, json);
            }
            else
            {
                lastDailySpin = ServerTime.InvalidTime();
            }

            if(json.containsKey(CONSECUTIVE_DAYS_KEY))
            {
                consecutiveDays = json.getInt(CONSECUTIVE_DAYS_KEY);
            }
            else
            {
                consecutiveDays = 0;
            }

            if(json.containsKey(DAILY_BOARD_KEY))
            {
                dailyBoardId = json.getInt(DAILY_BOARD_KEY);
            }
            else
            {
                dailyBoardId = 0;
            }

            JsonArray content = json.getJsonArray(ACTIVE_BOARDS_KEY);
            for (int a = 0; a < content.size(); a++)
            {
                SpinnerBoardProgress newProgress = new SpinnerBoardProgress(dataFormat, content.getJsonObject(a));
                spinnerBoardProgress.Add(newProgress.getStaticData().getDatabaseID(), newProgress);
            }
        }

        public JsonObjectBuilder toJsonObjectBuilder()
        {
            JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();

            // Written unconditionally, so lastDailySpin must be set; the parameterless constructor
            // leaves it null.
            lastDailySpin.SaveToJson(LAST_DAILY_SPIN_KEY, builder);
            builder.add(CONSECUTIVE_DAYS_KEY, consecutiveDays);
            
            // A value of 0 is omitted, which the constructor reads back as 0.
            if(dailyBoardId != 0)
            {
                builder.add(DAILY_BOARD_KEY, dailyBoardId);
            }

            JsonArrayBuilder jsonProgressList = GameServerStateBase.getJsonFactory().createArrayBuilder();
            // The array follows dictionary enumeration order. Reloading re-keys the entries by
            // board id, so that order does not matter.
            foreach (KeyValuePair<int, SpinnerBoardProgress> current in spinnerBoardProgress)
            {
                jsonProgressList.add(current.Value.toJson());
            }
            builder.add(ACTIVE_BOARDS_KEY, jsonProgressList);

            return builder;
        }
    }
}
