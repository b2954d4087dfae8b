// Stand-in for the game server's social answers: the mailbox, friends and visits, the airship
// leaderboards, the top islands and a friend's airship help. What one player's answer reads of
// another comes from the stored accounts (their states); the friend lists, which the player's state
// does not keep, are kept as friends/USER.json in the accounts folder (the friends as the client
// reads them). No airship order is made here: the shared code has no maker for one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using javax.json;
using MailSystem;
using Market;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        const int LEADERBOARD_LIMIT = 100;

        partial void AddSocialAnswers()
        {
            commandAnswers.Add(GameMailRefresh.commandCode, (account, command) => Mail(account, null));
            commandAnswers.Add(GameMailDelete.commandCode, (account, command) => Mail(account, command.toJson().getString("mail")));
            commandAnswers.Add(GameGetFriends.commandCode, (account, command) => Friends(account, null));
            commandAnswers.Add(GameAddFriend.commandCode, AddFriend);
            commandAnswers.Add(GameRemoveFriend.commandCode, (account, command) => Friends(account, friends =>
                friends.RemoveAll(f => f.getString(PlayerInfoBase.USER_ID_KEY) == command.toJson().getString("friend"))));
            commandAnswers.Add(GameSetFavoriteFriend.commandCode, (account, command) => Friends(account, friends =>
                friends.FindAll(f => f.getString(PlayerInfoBase.USER_ID_KEY) == command.toJson().getString("friend")).ForEach(f => f.obj["is_favorite"] = command.toJson().getBoolean("is_favorite"))));
            commandAnswers.Add(GameVisitFriend.commandCode, VisitFriend);
            commandAnswers.Add(GameLeaderboardView.commandCode, Leaderboards);
            commandAnswers.Add(GameIslandLeaderboardView.commandCode, IslandLeaderboard);
            commandAnswers.Add(GameOrderHelpFriend.commandCode, HelpFriend);
        }

        /// <summary>
        /// The stored mailbox (320), without a deleted mail: the answer takes it out of the stored
        /// state and the client's.
        /// </summary>
        ServerCommand Mail(Account account, string deleted)
        {
            JsonObject json = Player(account.state).mailbox.toJson();
            ArrayList mail = json.getJsonArray("mail").obj;
            mail.Remove(mail.Cast<Hashtable>().FirstOrDefault(m => (string)m["key"] == deleted));
            return new ResponseMailRefresh(new Mailbox(rules.getDataFormatVersion(), json), rules.getTime());
        }

        /// <summary>
        /// The friend list (405), each friend as their stored account shows them now; a change (a
        /// friend removed, a favourite marked) is stored first.
        /// </summary>
        ServerCommand Friends(Account account, Action<List<JsonObject>> change)
        {
            List<JsonObject> stored = StoredFriends(account);
            if (change != null)
            {
                change(stored);
                SaveFriends(account, stored);
            }
            Dictionary<string, JsonObject> states = StoredStates(account).ToDictionary(s => UserOf(s), s => s);
            SortedDictionary<string, Friend> friends = new SortedDictionary<string, Friend>();
            foreach (JsonObject friend in stored.Where(f => states.ContainsKey(f.getString(PlayerInfoBase.USER_ID_KEY))))
            {
                friends.Add(friend.getString(PlayerInfoBase.USER_ID_KEY), FriendOf(states[friend.getString(PlayerInfoBase.USER_ID_KEY)], friend.getBoolean("is_favorite")));
            }
            return new ResponseGetFriends(friends, rules.getTime());
        }

        /// <summary>
        /// The player whose friend code was typed (401), kept in the friend list; an unknown code
        /// (or the player's own) answers without a friend, which the client shows as refused.
        /// </summary>
        ServerCommand AddFriend(Account account, ServerCommand command)
        {
            string code = command.toJson().getString("friend");
            JsonObject state = StoredStates(account).FirstOrDefault(s => UserOf(s) != account.userId && InfoOf(s).getString("friend_code") == code);
            Friend friend = state == null ? null : FriendOf(state, false);
            List<JsonObject> stored = StoredFriends(account);
            if (friend != null && !stored.Any(f => f.getString(PlayerInfoBase.USER_ID_KEY) == friend.getUserId()))
            {
                stored.Add(friend.toJson());
                SaveFriends(account, stored);
            }
            return new ResponseAddFriend(friend, rules.getTime());
        }

        /// <summary>
        /// The friend's state for the visit (407): an unknown player is an error, an island the
        /// friend has not got is empty.
        /// </summary>
        ServerCommand VisitFriend(Account account, ServerCommand command)
        {
            JsonObject json = command.toJson();
            int island = json.getInt("island");
            JsonObject state = StoredStates(account).FirstOrDefault(s => json.containsKey("friend") && UserOf(s) == json.getString("friend"));
            PlayerState friend = state == null ? null : Player(state);
            ResponseVisitFriend visit = new ResponseVisitFriend(friend, island, rules.getTime());
            visit.setResult(friend == null ? VisitResult.INVALID_ID : friend.hasIsland(island) ? VisitResult.SUCCESS : VisitResult.NO_PASS_ID);
            return visit;
        }

        /// <summary>
        /// The four airship boards (1713): the stored players ranked by the tickets they hold.
        /// </summary>
        ServerCommand Leaderboards(Account account, ServerCommand command)
        {
            PlayerStateStatic statics = rules.getStaticData().getPlayerStaticState();
            List<PlayerState> players = StoredStates(account).Select(Player).ToList();
            foreach (PlayerState player in players)
            {
                player.getInfo().setAirshipShippingTickets(Tickets(player, statics.getAirshipShippingTicket()));
                player.getInfo().setAirshipAssistTickets(Tickets(player, statics.getAirshipAssistTicket()));
                player.getInfo().setMonthlyShippingTickets(Tickets(player, statics.getAirshipShippingTicketMonthly()));
                player.getInfo().setMonthlyAssistTickets(Tickets(player, statics.getAirshipAssistTicketMonthly()));
            }
            Func<EntityStatic, string, LeaderboardData> board = (ticket, name) =>
            {
                LeaderboardData data = new LeaderboardData(name, LEADERBOARD_LIMIT);
                data.entries = players.Select(p => new LeaderboardDataBase.Entry(p.getUserId(), string.Empty, (int)Tickets(p, ticket)) { player = p.getInfo() }).ToList();
                return Ranked(data, account.userId);
            };
            return new ResponseLeaderboardView_v2(board(statics.getAirshipShippingTicket(), "shipping"), board(statics.getAirshipAssistTicket(), "assist"),
                board(statics.getAirshipShippingTicketMonthly(), "shipping_monthly"), board(statics.getAirshipAssistTicketMonthly(), "assist_monthly"), rules.getTime());
        }

        /// <summary>
        /// The top islands of this week (1712): the votes in the stored players' voter boxes,
        /// tallied by island owner and island; the name ends in the week's start.
        /// </summary>
        ServerCommand IslandLeaderboard(Account account, ServerCommand command)
        {
            JsonObject json = command.toJson();
            int island = json.containsKey("island") ? json.getInt("island") : -1;
            DateTime now = DateTimeOffset.FromUnixTimeMilliseconds(rules.getTime().getLong()).UtcDateTime;
            DateTime week = now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7));
            LeaderboardData data = new LeaderboardData("top_islands_" + new DateTimeOffset(week, TimeSpan.Zero).ToUnixTimeMilliseconds(), LEADERBOARD_LIMIT);
            Dictionary<string, PlayerState> players = StoredStates(account).Select(Player).ToDictionary(p => p.getUserId());
            Dictionary<Tuple<string, int>, int> votes = new Dictionary<Tuple<string, int>, int>();
            foreach (PlayerState voter in players.Values)
            {
                JsonArray box = voter.getVoterBox().toJson().getJsonArray("votes");
                for (int i = 0; i < box.size(); i += 2)
                {
                    Tuple<string, int> vote = Tuple.Create(box.getString(i), box.getInt(i + 1));
                    if ((island == -1 || vote.Item2 == island) && players.ContainsKey(vote.Item1))
                    {
                        votes[vote] = votes.TryGetValue(vote, out int count) ? count + 1 : 1;
                    }
                }
            }
            data.entries = votes.Select(v => new LeaderboardDataBase.Entry(v.Key.Item1, v.Key.Item2.ToString(), v.Value) { player = players[v.Key.Item1].getInfo() }).ToList();
            return new ResponseIslandLeaderboardView(rules.getTime(), Ranked(data, account.userId));
        }

        /// <summary>
        /// A friend's airship help (1407): the requester's request, unhelped, is marked helped by
        /// this player in the requester's stored market, and the helper gets the request's reward;
        /// one already helped (or gone) gives the items back.
        /// </summary>
        ServerCommand HelpFriend(Account account, ServerCommand command)
        {
            JsonObject json = command.toJson();
            int slot = json.getInt("slot");
            string file = StoredFiles().FirstOrDefault(f => UserOf(Stored(f).getJsonObject("state")) == json.getString("user"));
            JsonObject requesterAccount = file == null ? null : Stored(file);
            PlayerState requester = requesterAccount == null ? null : Player(requesterAccount.getJsonObject("state"));
            MarketListing request;
            if (requester == null || !requester.getMarket().boatRequests.TryGetValue(slot, out request) || requester.getMarket().boatAssists.ContainsKey(slot))
            {
                return new ResponseOrderHelpFriend(rules.getTime(), json.getInt("item"), json.getInt("count"), 0);
            }
            PlayerState helper = Player(account.state);
            requester.getMarket().boatAssists[slot] = new MarketSoldData(helper.getDisplayName(), slot, helper.getFacebookId());
            requesterAccount.obj["state"] = requester.toJson().obj;
            File.WriteAllText(file, requesterAccount.toString());
            return new ResponseOrderHelpFriend(rules.getTime(), request.itemId, request.count, request.price);
        }

        /// <summary>
        /// The board's entries by score, highest first, with the asking player's rank (counted from
        /// 0, as the client shows it) and score; -1 for both when not on the board.
        /// </summary>
        static LeaderboardData Ranked(LeaderboardData data, string userId)
        {
            data.entries = data.entries.OrderByDescending(e => e.score).ThenBy(e => e.userId).Take(data.limit).ToList();
            int rank = data.entries.FindIndex(e => e.userId == userId);
            data.playerRank = rank;
            data.playerScore = rank < 0 ? -1 : data.entries[rank].score;
            return data;
        }

        static long Tickets(PlayerState player, EntityStatic ticket)
        {
            return ticket == null ? 0 : player.getInventory().count(ticket.getDatabaseID());
        }

        PlayerState Player(JsonObject state)
        {
            return new PlayerState(rules.getClientVersion(), state);
        }

        static JsonObject InfoOf(JsonObject state)
        {
            return state.getJsonObject(PlayerStateBase.PLAYER_INFO_KEY);
        }

        static string UserOf(JsonObject state)
        {
            return InfoOf(state).getString(PlayerInfoBase.USER_ID_KEY);
        }

        /// <summary>
        /// A friend as the client reads one: the player's info with the favourite mark.
        /// </summary>
        static Friend FriendOf(JsonObject state, bool favourite)
        {
            JsonObject json = JsonReader.createReader(InfoOf(state).toString()).readObject();
            json.obj["is_favorite"] = favourite;
            return new Friend(json);
        }

        IEnumerable<string> StoredFiles()
        {
            return Directory.GetFiles(accounts.Folder, "*.json");
        }

        static JsonObject Stored(string file)
        {
            return JsonReader.createReader(File.ReadAllText(file)).readObject();
        }

        /// <summary>
        /// Every stored player's state; the asking account's is the one being answered.
        /// </summary>
        List<JsonObject> StoredStates(Account account)
        {
            return StoredFiles().Select(f => Stored(f).getJsonObject("state")).Where(s => UserOf(s) != account.userId).Append(account.state).ToList();
        }

        string FriendsFile(Account account)
        {
            return Path.Combine(accounts.Folder, "friends", account.userId + ".json");
        }

        List<JsonObject> StoredFriends(Account account)
        {
            List<JsonObject> friends = new List<JsonObject>();
            if (File.Exists(FriendsFile(account)))
            {
                JsonArray json = JsonReader.createReader(File.ReadAllText(FriendsFile(account))).readArray();
                for (int i = 0; i < json.size(); i++)
                {
                    friends.Add(json.getJsonObject(i));
                }
            }
            return friends;
        }

        void SaveFriends(Account account, List<JsonObject> friends)
        {
            JsonArrayBuilder json = GameServerState.getJsonFactory().createArrayBuilder();
            friends.ForEach(f => json.add(f));
            Directory.CreateDirectory(Path.GetDirectoryName(FriendsFile(account)));
            File.WriteAllText(FriendsFile(account), json.build().toString());
        }
    }
}
