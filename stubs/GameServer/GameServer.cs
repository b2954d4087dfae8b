// Stand-in for the game's server: answers the client's three addresses on one HTTP listener.
// msm2auth takes an AuthRequest (form field "data") and answers it by its request id; msm2rh takes
// an array of {request, data} and answers each by its request name; msm2csr stores the support
// form. Answers are JSON arrays of the game's responses ({type, ...}), which the client dispatches
// by type. The sign-in token comes in the "Bearer" header and keys the account.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Game;
using Game.Shared;
using Game.Shared.Command;
using javax.json;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        const int LOGIN = 10;
        const int DLC_SYNC = 8;
        const int ADMIN_LOAD_PRESET = 7;

        readonly HttpListener listener = new HttpListener();
        readonly Accounts accounts;
        readonly Rules rules;

        // The answers to auth requests, by request id (the account has no state before its first login).
        readonly Dictionary<int, Action<Account, AuthRequest, NameValueCollection, JsonArrayBuilder>> authAnswers;
        // The answers to game requests, by request name, for a signed-in account.
        readonly Dictionary<string, Action<Account, JsonObject, JsonArrayBuilder>> gameAnswers;
        // The response commands a submitted command gets back inside the queue's acceptance (101),
        // by command type (null: none); each is applied to the stored state too, as the client
        // applies it.
        readonly Dictionary<int, Func<Account, ServerCommand, ServerCommand>> commandAnswers = new Dictionary<int, Func<Account, ServerCommand, ServerCommand>>();

        public GameServer(int port, string accountsFolder)
        {
            Address = "http://127.0.0.1:" + port + "/";
            accounts = new Accounts(accountsFolder);
            rules = new Rules(Path.Combine(AppContext.BaseDirectory, "data"));
            authAnswers = new Dictionary<int, Action<Account, AuthRequest, NameValueCollection, JsonArrayBuilder>>
            {
                { DLC_SYNC, DlcSync },
                { LOGIN, Login },
                { ADMIN_LOAD_PRESET, LoadPreset },
            };
            gameAnswers = new Dictionary<string, Action<Account, JsonObject, JsonArrayBuilder>>
            {
                { GameServerStateBase.REQUEST_PLAYER_SYNC, PlayerSync },
                { GameServerStateBase.REQUEST_SUBMIT_COMMANDS, SubmitCommands },
            };
            AddMarketAnswers();
            AddSocialAnswers();
            AddPlayerAnswers();
            listener.Prefixes.Add(Address);
            listener.Start();
        }

        // Each feature's answers (its own file) add themselves to the tables above.
        partial void AddMarketAnswers();
        partial void AddSocialAnswers();
        partial void AddPlayerAnswers();

        public string Address { get; private set; }

        /// <summary>
        /// Answers requests, one at a time until the process ends.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                NameValueCollection form = new NameValueCollection();
                foreach (string field in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = field.IndexOf('=');
                    form.Add(WebUtility.UrlDecode(eq < 0 ? field : field.Substring(0, eq)), eq < 0 ? string.Empty : WebUtility.UrlDecode(field.Substring(eq + 1)));
                }
                string answer;
                try
                {
                    answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), context.Request.Headers["Bearer"], form);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.StatusCode = 500;
                    answer = string.Empty;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        string Answer(string path, string token, NameValueCollection form)
        {
            JsonArrayBuilder answer = GameServerState.getJsonFactory().createArrayBuilder();
            Account account = accounts.Find(token);
            rules.updateFrameTime(rules.internalNowCalanderTime());
            if (path == "msm2csr")
            {
                JsonObjectBuilder fields = GameServerState.getJsonFactory().createObjectBuilder();
                foreach (string name in form)
                {
                    fields.add(name, form[name]);
                }
                string folder = Path.Combine(accounts.Folder, "support");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fffffff") + ".json"), fields.build().toString());
                Console.WriteLine("support form from " + form["userGameId"]);
                return string.Empty;
            }
            JsonReader data = JsonReader.createReader(form[GameServerStateBase.REQUEST_DATA_KEY]);
            if (path == "msm2auth")
            {
                AuthRequest request = new AuthRequest(data.readObject());
                Action<Account, AuthRequest, NameValueCollection, JsonArrayBuilder> authAnswer;
                if (authAnswers.TryGetValue(request.requestId, out authAnswer))
                {
                    authAnswer(account, request, form, answer);
                }
                else
                {
                    Console.WriteLine("auth request " + request.requestId + " has no answer here");
                }
            }
            else if (path == "msm2rh")
            {
                JsonArray requests = data.readArray();
                for (int i = 0; i < requests.size(); i++)
                {
                    JsonObject request = requests.getJsonObject(i);
                    Action<Account, JsonObject, JsonArrayBuilder> gameAnswer;
                    if (account == null || account.state == null)
                    {
                        answer.add(new ResponseRequireAuth { message = "not signed in" }.toJson());
                        break;
                    }
                    else if (gameAnswers.TryGetValue(request.getString(GameServerStateBase.REQUEST_KEY), out gameAnswer))
                    {
                        gameAnswer(account, request.getJsonObject(GameServerStateBase.REQUEST_DATA_KEY), answer);
                    }
                    else
                    {
                        Console.WriteLine("game request " + request.getString(GameServerStateBase.REQUEST_KEY) + " has no answer here");
                    }
                }
            }
            return answer.build().toString();
        }

        /// <summary>
        /// The content is the bundles the client ships: no address to fetch others from.
        /// </summary>
        void DlcSync(Account account, AuthRequest request, NameValueCollection form, JsonArrayBuilder answer)
        {
            answer.add(new ResponseDLCSync { dlcAddress = string.Empty, versionId = rules.getStaticDataVersion(), minVersion = rules.getStaticDataVersion() }.toJson());
        }

        /// <summary>
        /// Makes the account's player on its first login. Answers the offers, the clock and the new
        /// session; the player's state rides along unless the client's saved state is the one the
        /// server holds (the session and sequence it last had accepted), or the one before the
        /// queue the client says it sent last: the client then sends that queue again in the new
        /// session (as sequence 0, which repeats its answer) and its saved queue after it.
        /// A login that names another session than the account's current one comes from another
        /// device (a new install names none of the account's): it is refused with error 16 unless
        /// it takes over (kick -1), which opens a new session.
        /// </summary>
        void Login(Account account, AuthRequest request, NameValueCollection form, JsonArrayBuilder answer)
        {
            if (account == null)
            {
                answer.add(new ResponseRequireAuth { message = "not signed in" }.toJson());
                return;
            }
            if (account.state != null && request.previousSession != account.session && request.kick != -1)
            {
                answer.add(new ResponseError { errorId = 16, message = "The account is signed in on another device" }.toJson());
                Console.WriteLine("login " + account.userId + " refused: session " + account.session + " is active elsewhere");
                return;
            }
            bool sync = account.state == null || request.previousSession != account.session
                || (request.previousSequence != account.sequence && (request.previousSequence + 1 != account.sequence || request.previousSessionAttemptedQueues == 0));
            if (account.state == null)
            {
                account.userId = Guid.NewGuid().ToString("N");
                account.friendCode = account.userId.Substring(0, 8).ToUpperInvariant();
                account.created = rules.internalNowCalanderTime().getLong();
                account.state = rules.NewPlayer(account.userId, account.friendCode, account.created);
                Console.WriteLine("new player " + account.userId + " (friend code " + account.friendCode + ")");
            }
            answer.add(new ResponseCouponData { couponList = rules.Coupons }.toJson());
            answer.add(new ResponseClock { time = rules.internalNowCalanderTime().getLong() }.toJson());

            ResponseLoginSuccessful login = new ResponseLoginSuccessful(account.session + 1, account.session, account.sequence, new ServerTime(account.created));
            account.session++;
            account.sequence = 0;
            account.sessionId = Guid.NewGuid().ToString("N");
            JsonObject json = login.toJson().build();
            json.obj[ResponseLoginSuccessful.SESSION_ID_KEY] = account.sessionId;
            json.obj[ResponseLoginSuccessful.RESPONSE_ADDRESS_KEY] = Address;
            if (sync)
            {
                json.put(ResponseLoginSuccessful.SYNC_DATA_KEY, account.state);
            }
            answer.add(json);
            accounts.Save(account);
            Console.WriteLine("login " + account.userId + ", session " + account.session + (sync ? ", state sent" : ""));
        }

        /// <summary>
        /// A preset is a player state kept as presets/NAME.json in the accounts folder; loading it
        /// makes it the account's player.
        /// </summary>
        void LoadPreset(Account account, AuthRequest request, NameValueCollection form, JsonArrayBuilder answer)
        {
            string file = Path.Combine(accounts.Folder, "presets", Path.GetFileName(form["preset"] ?? string.Empty) + ".json");
            if (account == null || account.state == null)
            {
                answer.add(new ResponseRequireAuth { message = "not signed in" }.toJson());
            }
            else if (!File.Exists(file))
            {
                answer.add(new ResponseError { errorId = 17, message = "No preset named " + form["preset"] }.toJson());
            }
            else
            {
                JsonObject preset = JsonReader.createReader(File.ReadAllText(file)).readObject();
                account.state = rules.WithIdentity(preset, account.userId, account.friendCode, account.created);
                accounts.Save(account);
                answer.add(new ResponsePlayerState { stateData = StateAsOf(account) }.toJson());
            }
        }

        void PlayerSync(Account account, JsonObject data, JsonArrayBuilder answer)
        {
            answer.add(new ResponsePlayerState { stateData = StateAsOf(account) }.toJson());
            Console.WriteLine("state of " + account.userId + " sent");
        }

        /// <summary>
        /// The stored state marked with the session and the last queue it holds: the client keeps
        /// the state it is sent with these and names them at its next login.
        /// </summary>
        JsonObject StateAsOf(Account account)
        {
            PlayerState player = new PlayerState(rules.getClientVersion(), account.state);
            player.getInfo().loadedSessionIndex = account.session;
            player.getInfo().loadedSequenceIndex = account.sequence;
            return player.toJson();
        }

        /// <summary>
        /// Applies a queue that is the next of the account's session (101 with the commands'
        /// answers, a command answered with nothing adding none), accepts a resend of the last one
        /// without applying it again (the same 101 again), and rejects any other (102): the client
        /// then asks for the state. The stored state takes the queue, then each answer in turn as
        /// the client folds them into its snapshot, so an answer sees the ones before it.
        /// </summary>
        void SubmitCommands(Account account, JsonObject data, JsonArrayBuilder answer)
        {
            ServerCommandQueue queue = new ServerCommandQueue(data);
            ServerCommandQueue responses = new ServerCommandQueue();
            if (queue.sessionIndex == account.session && queue.sequenceIndex == account.sequence + 1)
            {
                account.state = rules.Apply(account.state, queue);
                foreach (ServerCommand command in queue.commands())
                {
                    Func<Account, ServerCommand, ServerCommand> commandAnswer;
                    ServerCommand response = command != null && commandAnswers.TryGetValue(command.commandType(), out commandAnswer) ? commandAnswer(account, command) : null;
                    if (response != null)
                    {
                        responses.Add(response);
                        ServerCommandQueue applied = new ServerCommandQueue();
                        applied.Add(response);
                        account.state = rules.Apply(account.state, applied);
                    }
                }
                account.sequence = queue.sequenceIndex;
                account.accepted = new ResponseCommandsAccepted { commands = responses, index = queue.sequenceIndex }.toJson().build();
                accounts.Save(account);
                Console.WriteLine("queue " + queue.sequenceIndex + " of " + account.userId + " applied: " + string.Join(", ", queue.commands().ConvertAll(c => c == null ? "?" : c.commandName())));
            }
            else if (queue.sessionIndex != account.session || queue.sequenceIndex != account.sequence)
            {
                answer.add(new ResponseCommandsRejected { message = "queue " + queue.sessionIndex + "/" + queue.sequenceIndex + " is not the next of " + account.session + "/" + account.sequence }.toJson());
                Console.WriteLine("queue " + queue.sessionIndex + "/" + queue.sequenceIndex + " of " + account.userId + " rejected");
                return;
            }
            answer.add(account.accepted ?? new ResponseCommandsAccepted { commands = responses, index = queue.sequenceIndex }.toJson().build());
        }
    }
}
