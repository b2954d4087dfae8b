/*
 * Keeps a bounded queue of votes, each a user id and an island id. Two times gate resets:
 * canReset, the next allowed reset time, and didReset, the time of the last reset. The JSON
 * constructor reads votes as a flat array of alternating strings and ints and restores didReset,
 * and toJson writes the same layout plus a derived canReset flag. addVote drops the oldest vote at
 * MAX_VOTES, canVote rejects a repeated user and island pair, and checkCanReset allows a reset
 * only once the next-reset time has come and is later than the last reset.
 */
using System.Collections;
using System.Collections.Generic;

namespace Game.Shared {

    public abstract class VoterBoxBase {
        protected const string VOTES_KEY            = "votes";
        protected const string CANRESET_KEY         = "canReset";
        protected const string NEXTRESET_KEY        = "timestamp";
        protected const string LASTRESET_KEY        = "latestReset";
        /// <summary>
        /// This is the cap on queued votes. At this size addVote dequeues the oldest vote before
        /// adding the new one.
        /// </summary>
        protected const int    MAX_VOTES            = 250;

        public class Vote {
            public string           userId;
            public int              islandId;

            public Vote(string userId, int islandId) {
                this.userId = userId;
                this.islandId = islandId;
            }
        }

        /// <summary>
        /// The queue keeps arrival order, so its front is the oldest vote and the one dropped when
        /// the queue is full.
        /// </summary>
        protected Queue<Vote>   votes = new Queue<Vote>();
        protected ServerTime    didReset;
        protected ServerTime    canReset;

        public VoterBoxBase() { }
        public VoterBoxBase(int dataFormat, javax.json.JsonObject json) {
            // Get Votes
            javax.json.JsonArray votes = json.getJsonArray(VOTES_KEY);
            // The array holds pairs, with the user id at an even index and the island id right
            // after it, so the loop steps by two; for example ["a",3,"b",5] gives two votes.
            for (int x = 0; x < votes.size(); x += 2) {
                this.votes.Enqueue(new VoterBoxBase.Vote(votes.getString(x), votes.getInt(x + 1)));
            }

            canReset = new ServerTime(NEXTRESET_KEY, json);

            // Older data has no latestReset; canReset true maps to an invalid time, and otherwise
            // didReset equals canReset, which blocks a reset until a new next-reset time is set.
            if(json.containsKey(LASTRESET_KEY)) {
                didReset = new ServerTime(LASTRESET_KEY, json);
            }
            else if(json.containsKey(CANRESET_KEY) && json.getBoolean(CANRESET_KEY)) {
                didReset = ServerTime.InvalidTime();
            }
            else {
                didReset = canReset;
            }

        }

        public javax.json.JsonObject toJson() {
            javax.json.JsonObjectBuilder builder    = GameServerStateBase.getJsonFactory().createObjectBuilder();
            javax.json.JsonArrayBuilder votes       = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (var v in this.votes) {
                votes.add(v.userId);
                votes.add(v.islandId);
            }

            builder.add(VOTES_KEY, votes);
            // The boolean is derived from the two times and is true when the next reset is later
            // than the last one. On reload the constructor prefers latestReset, which is also
            // written below.
            builder.add(CANRESET_KEY, canReset.isAfter(didReset));
            canReset.SaveToJson(NEXTRESET_KEY, builder);
            didReset.SaveToJson(LASTRESET_KEY, builder);

            return builder.build();
        }

        public void addVote(string userId, int island) {
            // At the cap the oldest vote is removed first, so the count stays at MAX_VOTES after
            // the add.
            if (votes.Count == MAX_VOTES) { votes.Dequeue(); }
            votes.Enqueue(new Vote(userId, island));
        }

        /// <summary>
        /// Scans the whole queue. string.CompareTo is culture-sensitive, and a vote already dropped
        /// from a full queue no longer blocks a repeat.
        /// </summary>
        public bool canVote(string userId, int island) {
            foreach (var vote in votes) {
                if (vote.userId.CompareTo(userId) == 0 && vote.islandId == island) { return false; }
            }

            return true;
        }

        public bool checkCanReset(ServerTime when) {
            // Both conditions are needed. For example, with canReset at 100 and didReset at 50,
            // any time of 100 or later gives true. After reset(120), didReset is 120, so the
            // result stays false until setNextReset moves canReset past 120.
            return when.isEqualOrAfter(canReset) && canReset.isAfter(didReset);
        }

        public void reset(ServerTime when) {
            // Clears the votes by creating a fresh queue and records when as the last reset. If
            // when is at or after canReset, checkCanReset stays false until setNextReset moves
            // canReset later.
            votes = new Queue<Vote>();
            didReset = new ServerTime(when);
        }

        public void setNextReset(ServerTime when) {
            canReset = new ServerTime(when);
        }

        public ServerTime getCanReset() {
            return canReset;
        }

        public ServerTime getDidReset() {
            return didReset;
        }
    }
}
