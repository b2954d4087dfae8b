// Stand-in for the game server's account store: one JSON file per account in a folder, named by
// a hash of the sign-in token that keys the account.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Game;
using javax.json;

namespace GameServerStandIn
{
    public class Account
    {
        public string token;
        public string userId;
        public string friendCode;
        public long created;
        // The session the last login opened and the last queue accepted in it.
        public string sessionId = string.Empty;
        public int session;
        public int sequence;
        // The answer (101) to that queue, repeated for a resend of it.
        public JsonObject accepted;
        // The player's state, as PlayerState.toJson writes it.
        public JsonObject state;
    }

    public class Accounts
    {
        readonly string folder;

        public Accounts(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public string Folder
        {
            get { return folder; }
        }

        /// <summary>
        /// The account the token signs in to: one without a state when the token has none yet;
        /// null without a token.
        /// </summary>
        public Account Find(string token)
        {
            string file = FileOf(token);
            if (string.IsNullOrEmpty(token) || !File.Exists(file))
            {
                return string.IsNullOrEmpty(token) ? null : new Account { token = token };
            }
            JsonObject json = JsonReader.createReader(File.ReadAllText(file)).readObject();
            return new Account
            {
                token = token,
                userId = json.getString("user"),
                friendCode = json.getString("friend_code"),
                created = json.getJsonNumber("created").longValue(),
                sessionId = json.getString("session_id"),
                session = json.getInt("session"),
                sequence = json.getInt("sequence"),
                accepted = json.containsKey("accepted") ? json.getJsonObject("accepted") : null,
                state = json.getJsonObject("state"),
            };
        }

        public void Save(Account account)
        {
            JsonObjectBuilder json = GameServerState.getJsonFactory().createObjectBuilder()
                .add("user", account.userId)
                .add("friend_code", account.friendCode)
                .add("created", account.created)
                .add("session_id", account.sessionId)
                .add("session", account.session)
                .add("sequence", account.sequence)
                .add("state", account.state);
            if (account.accepted != null)
            {
                json.add("accepted", account.accepted);
            }
            // Written whole, so whoever reads the file meanwhile reads the last one.
            File.WriteAllText(FileOf(account.token) + ".tmp", json.build().toString());
            File.Move(FileOf(account.token) + ".tmp", FileOf(account.token), true);
        }

        string FileOf(string token)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(token ?? string.Empty));
            return Path.Combine(folder, Convert.ToHexString(hash, 0, 16).ToLowerInvariant() + ".json");
        }
    }
}
