/*
 * Defines the static shape of a spinner board: its length, prizes placed at board locations, a
 * loot table for dice roll values and optional timers during which the board is active. fromJson
 * and toJsonObjectBuilder mirror each other, and Create builds a board through Unity's
 * ScriptableObject.CreateInstance before filling it from JSON. locationPrize maps a zero-based
 * slot to the one-based prize locations. getBoardTimer and GetAssociatedFreeBoard pick the first
 * timer, and then the first board, active at a given time.
 */
using javax.json;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Game.Shared
{
    /// <summary>
    /// One prize placed on a board. location is one-based, as locationPrize shows, and count is the
    /// quantity granted.
    /// </summary>
    [Serializable]
    public class PrizeLocation
    {
        protected const string PRIZE_LOCATION_KEY = "location";
        protected const string PRIZE_ID_KEY = "prizeId";
        protected const string PRIZE_COUNT_KEY = "count";

        [UnityEngine.SerializeField]
        [Sirenix.OdinInspector.ShowInInspector]
        public int location;
        [UnityEngine.SerializeField]
        [Sirenix.OdinInspector.ShowInInspector]
        [EntityField()]
        public int prizeId;
        [UnityEngine.SerializeField]
        [Sirenix.OdinInspector.ShowInInspector]
        public int count;

        public PrizeLocation() { }
        public PrizeLocation(int location, int prizeId, int count)
        {
            this.location = location;
            this.prizeId = prizeId;
            this.count = count;
        }

        public PrizeLocation(int dataFormat, JsonObject json)
        {
            location = json.getInt(PRIZE_LOCATION_KEY);
            prizeId = json.getInt(PRIZE_ID_KEY);
            count = json.getInt(PRIZE_COUNT_KEY);
        }

        public JsonObjectBuilder toJson()
        {
            JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
            builder.add(PRIZE_LOCATION_KEY, location);
            builder.add(PRIZE_ID_KEY, prizeId);
            builder.add(PRIZE_COUNT_KEY, count);

            return builder;
        }

        public static JsonArray listToJsonArray(int dataFormat, List<PrizeLocation> list)
        {
            JsonArrayBuilder builder = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (PrizeLocation current in list)
            {
                builder.add(current.toJson());
            }

            return builder.build();
        }

        /// <summary>
        /// An empty array gives an empty list. Each element must hold all three keys.
        /// </summary>
        public static List<PrizeLocation> jsonArrayToList(int dataFormat, JsonArray contents)
        {
            List<PrizeLocation> output = new List<PrizeLocation>();
            for (int a = 0; a < contents.size(); ++a)
            {
                output.Add(new PrizeLocation(dataFormat, contents.getJsonObject(a)));
            }

            return output;
        }
    }

    public class SpinnerBoardStaticBase : EntityStatic
    {
        protected const string BOARD_LENGTH_KEY = "boardLength";
        protected const string PRIZE_LIST_KEY = "prizeList";
        protected const string ROLL_VALUES_KEY = "rollValues";
        protected const string ACTIVE_TIMES_KEY = "activeTimes";

        [Sirenix.OdinInspector.ShowInInspector]
        public int boardLength;
        [UnityEngine.SerializeField]
        [Sirenix.OdinInspector.ShowInInspector]
        public List<PrizeLocation> prizes;
        [UnityEngine.SerializeField]
        [Sirenix.OdinInspector.ShowInInspector]
        public LootBagStatic rollValues;
        [UnityEngine.SerializeField]
        [Sirenix.OdinInspector.ShowInInspector]
        public List<EventTimer> activeTimes = new List<EventTimer>();

        public SpinnerBoardStaticBase() { }
        /// <summary>
        /// The board is built through ScriptableObject.CreateInstance because Unity does not
        /// support creating ScriptableObject instances with new.
        /// </summary>
        public static SpinnerBoardStatic Create(int dataFormat, JsonObject obj)
        {
            SpinnerBoardStatic static1 = ScriptableObject.CreateInstance<SpinnerBoardStatic>();
            static1.fromJson(dataFormat, obj);
            return static1;
        }

        public override EntityType getType()
        {
            return EntityType.SPINNERBOARD;
        }

        public override void fromJson(int dataFormat, JsonObject obj)
        {
            // The base fields are read first. Length, prize list and roll values are required
            // keys.
            base.fromJson(dataFormat, obj);
            boardLength = obj.getInt(BOARD_LENGTH_KEY);
            prizes = PrizeLocation.jsonArrayToList(0, obj.getJsonArray(PRIZE_LIST_KEY));
            rollValues = LootBagStatic.Create(dataFormat, obj.getJsonObject(ROLL_VALUES_KEY));

            // The list is replaced before reading, so calling fromJson again does not append to
            // the old timers. An absent key leaves it empty.
            activeTimes = new List<EventTimer>();
            if(obj.containsKey(ACTIVE_TIMES_KEY))
            {
                JsonArray contents = obj.getJsonArray(ACTIVE_TIMES_KEY);
                for(int a = 0; a < contents.size(); ++a)
                {
                    activeTimes.Add(new EventTimer(dataFormat, contents.getJsonObject(a)));
                }
            }
        }

        public override JsonObject toJson()
        {
            return toJsonObjectBuilder().build();
        }
        protected override JsonObjectBuilder toJsonObjectBuilder()
        {
            JsonObjectBuilder builder = base.toJsonObjectBuilder();
            builder.add(BOARD_LENGTH_KEY, boardLength);
            builder.add(PRIZE_LIST_KEY, PrizeLocation.listToJsonArray(0, prizes));
            builder.add(ROLL_VALUES_KEY, rollValues.toJson());

            JsonArrayBuilder jsonActiveTimes = GameServerStateBase.getJsonFactory().createArrayBuilder();
            for(int a = 0; a < activeTimes.Count; ++a)
            {
                jsonActiveTimes.add(activeTimes[a].toJson());
            }
            // The key is always written, even for an empty list, and fromJson accepts it either
            // way.
            builder.add(ACTIVE_TIMES_KEY, jsonActiveTimes);
            return builder;
        }

        public InventoryEntity locationPrize(int slotId)
        {
            foreach (PrizeLocation current in prizes)
            {
                // slotId is zero-based and location one-based, so slot 4 matches location 5. The
                // first match wins, and null means the slot has no prize.
                if (current.location == (slotId + 1))
                {
                    return new InventoryEntity(current.prizeId, current.count);
                }
            }

            return null;
        }

        public EventTimer getBoardTimer(ServerTime when)
        {
            // When timers overlap, list order decides which one is returned.
            for(int a = 0; a < activeTimes.Count; ++a)
            {
                if(activeTimes[a].isActiveAt(when))
                {
                    return activeTimes[a];
                }
            }
            return null;
        }

        //return valid board id or 0 if not a free board
        public static int GetAssociatedFreeBoard(ServerTime when)
        {
            // Boards are checked in getSpinnerBoards order, and the first one with any timer
            // active at when is returned.
            List<SpinnerBoardStatic> boardList = GameServerState.Instance.getStaticData().getSpinnerBoards();
            for(int a = 0; a < boardList.Count; ++a)
            {
                SpinnerBoardStatic current = boardList[a];

                if(current.getBoardTimer(when) != null)
                {
                    return current.getDatabaseID();
                }
            }
            return 0;
        }
    }
}
