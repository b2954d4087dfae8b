/*
 * Client-side state manager for a Unity game, used as a singleton. It loads and saves the player's
 * data as a set of JSON files inside a VFS pack, and it builds a ServerCommand object for every
 * player action. enqueueCommand runs each command on the active player at once and gathers it into
 * a queue, which is later posted to the game server over HTTP. Each update saves dirty data, waits
 * for DLC availability, enqueues automatic commands, syncs the player and decides whether to send
 * the queue. Replies from the auth and game endpoints both pass through handleServerResponse,
 * which calls handler methods that setupResponseMaps found by reflection. A second copy of the
 * player, lastSaveSnapshot, moves forward only when internalFlattenSavedSnapshot replays a sent
 * queue on it. When disableServer is set, no requests go out and the responses are built locally.
 */
using UnityEngine;

using System;
using System.IO;
using UnityCommon;

using javax.json;

using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using Game.Shared;
using Game.Shared.Command;
using Game.Shared.QUANERO;
using DLC;
using AuthClient;
using Localization;
using Localization.Sources;
using Market;
using MailSystem;
using Options;
using UnityCommon.Util;
using UnityCommon.Singleton;
using System.Linq;
using System.Text;
using System.Reflection;
using UnityEngine.Purchasing;

namespace Game
{
    public class GameServerState : GameServerStateBase, IResettable
    {
        /// <summary>
        /// Runs once, before the type is first used. It reads the server.txt overrides, then makes
        /// sure the VFS has a file system under packName with two raw drivers over the packName
        /// save folder. The two drivers differ only in the last flag passed to Utils.GetSavePath.
        /// Because of the contains checks, re-running this against a file system that already
        /// exists does not add the same driver twice.
        /// </summary>
        static GameServerState()
        {
            // Reads the override file before anything uses serverAddress or
            // solvedexAuthServerAddress. The instance constructor and Init repeat the read; each
            // repeat sets only the override fields whose keys appear in the file.
            GameServerState.CheckServerOverrideSettings();

            var storagePack = packName;
            if (!string.IsNullOrEmpty(storagePack))
            {
                // Looks up the file system already registered for the pack. If there is none, it
                // creates an empty one and registers it under the same name, so that later VFS
                // paths of the form playerState:folder/file resolve.
                FileSystem fs = VFS.GetFileSystem(storagePack, true);
                if (fs == null)
                {
                    fs = new FileSystem();
                    VFS.AddFileSystem(storagePack, fs);
                }

                var userReadWriteDriver = new RawFileSystemDriver(Utils.GetSavePath(string.Format("{0}/", packName), true, true));
                if (!fs.contains(userReadWriteDriver))
                {
                    fs.addDriver(userReadWriteDriver);
                }

                var resourceDriver = new RawFileSystemDriver(Utils.GetSavePath(string.Format("{0}/", packName), true, false));
                if (!fs.contains(resourceDriver))
                {
                    fs.addDriver(resourceDriver);
                }
            }
        }

        /// <summary>
        /// Working copy of the default command attributes. It is deep-copied at construction, on a
        /// successful login and after each online queue flush, and internalSetDefaultAttributes
        /// merges new defaults into it. checkCommandQueue reads its delay and queue-size
        /// thresholds, and enqueueCommand reads its debug settings.
        /// </summary>
        private CommandAttributes combinedCommandAttribute;
        /// <summary>
        /// Folder name used when there is no login information. userGameID falls back to it, and
        /// Login and realPlayerSync load from it. playerSaveFileName returns it only while the
        /// server is disabled, so only offline play ever saves into this folder.
        /// </summary>
        const string STATIC_USER_ID = "00";

		const string ITUNES_APP_STORE_URL = "itms-apps://itunes.apple.com/app/my-singing-monsters-dawn-fire/idYOUR_APP_ID?ls=1&mt=8";
		/// <summary>
		/// Opened by handleInvalidClient_NotificationDismissed once the invalid-client-version
		/// notice has been dismissed.
		/// </summary>
		const string GOOGLE_APP_STORE_URL = "https://play.google.com/store/apps/details?id=com.example.msm2";
		const string AMAZON_APP_STORE_URL = "http://www.amazon.com/gp/mas/dl/android?p=com.example.msm2";

        /// <summary>
        /// Offline switch, taken from ServerSettings when the type loads. When it is true, auth and
        /// command requests are never sent and checkAuthSession always succeeds. DLC, friends,
        /// market, newspaper and spinner board responses are built locally, and flushCommandQueue
        /// applies each queue straight to the snapshot.
        /// </summary>
        public static bool disableServer = !ServerSettings.serverEnabled;

        /// <summary>
        /// Command batches pushed by the server. The list stays null until addServerForcedCommands
        /// receives the first batch. update replays every batch on the active player in the order
        /// they arrived, then sets the list back to null, so each batch is applied only once.
        /// </summary>
        protected List<ResponseLaunchCommands> serverForcedCommands = null;

        /// <summary>
        /// Load and save switches. When loading is off, Login and realPlayerSync always read the
        /// STATIC_USER_ID folder. When saving is off, saveState returns before writing anything,
        /// whatever the dirty flags say.
        /// </summary>
        private bool load_player_state = true;
        private bool save_player_state = true;

        /// The pack name where save files are stored.
        /// This value is concatenated in front of save names to create VFS paths.
        /// Examples: "my_pack.sav", "some_dir/my_save.json"
        public const string packName = "playerState";
        
        /// <summary>
        /// Files at the root of the pack, outside any user folder. saveStaticData writes
        /// staticData.sav and loadStaticData reads it back. accountInfo.txt is only read here, by
        /// LoadAccountInfo.
        /// </summary>
        private const string staticFileName = "staticData.sav";
        private const string accountFileName = "accountInfo.txt";

        /// <summary>
        /// Used both as the name of the SecureStorage property set and as the entry read inside
        /// that set. LoadAccountInfo tries it only when accountInfo.txt could not be opened, and
        /// clearSecureStorage removes the whole set.
        /// </summary>
        const string SECURE_STORAGE_ACCOUNT_INFO_KEY = "accountInfo";
        /// an auth address that overrides the entire auth server address for quickly changing on device for testing
        /// will be null for pretty much everyone
        private static string _authOverrideAddress = null;
        /// a game address that overrides the entire game server address for quickly changing on device for testing
        /// will be null for pretty much everyone
        private static string _serverOverrideAddress = null;
        /// the URL of the auth server concatenated with paths to specific servelets
        protected string authAddress = null;

        /// <summary>
        /// game address the URL of the game server concatenated with paths to specific servelets
        /// </summary>
		private string gameAddress = null;
        /// <summary>
        /// Built lazily from serverAddress by CSRAddress and handed to CSRSupport when SendCSRData
        /// gathers a support report.
        /// </summary>
        private string csrAddress = null;

        /// <summary>
        /// Key under which toJsonBuilder writes the auth session into state.sav. fromJson never
        /// reads it back and sets authSession to null instead, so every load of a save needs a
        /// fresh login.
        /// </summary>
        protected const string AUTH_SESSION_KEY = "authSession";

        /// <summary>
        /// Per-user files, each stored as packName:userGameId/name. state.sav holds this object's
        /// own toJson output and carries the version keys that decide whether loadStateFile reads
        /// the other files. The other files each hold one part of the snapshot or local-only data.
        /// </summary>
        private const string STATE_FILE = "state.sav";
        private const string MARKET_FILE = "market.sav";
        private const string ISLAND_FILE = "islands.sav";
        private const string COUPON_FILE = "coupons.sav";
        private const string QUANERO_FILE = "quanero.sav";
        private const string TESTER_FILE = "tester.sav";
        private const string INVENTORY_FILE = "inventory.sav";
        private const string SPINNER_FILE = "spinners.sav";
        private const string QUESTS_FILE = "quests.sav";
        public const string PLAYER_INFO_FILE = "playerInfo.sav";
        private const string MAIL_FILE = "mailbox.sav";
        private const string TOKENBOX_FILE = "tokenbox.sav";
        private const string VOTERBOX_FILE = "voterbox.sav";
        private const string BULLETIN_NEWS_FILE = "bulletinNews.sav";
        private const string OPTIONS_FILE = "options.sav";
        private const string SESSION_DATA_FILE = "sessionData.sav";
        private const string AD_SEGMENT_DATA_FILE = "AdSegementData.sav";
        private const string LOCAL_AD_DATA_FILE = "localAdData.sav";
        /// <summary>
        /// Keys in the combined JSON that loadStateFile assembles and fromJson takes apart. The
        /// options and bulletin files are written with the same key inside them, so fromJson has to
        /// unwrap those two objects twice.
        /// </summary>
        private const string OPTIONS_KEY = "options";
        private const string BULLETIN_KEY = "bulletinNews";
        private const string SESSION_DATA_KEY = "sessionData";
        private const string LOCAL_AD_DATA_KEY = "localAdData";
        private const string DEFAULT_ATTRIBUTES_KEY = "defaultAttributes";
        /// <summary>
        /// One shared metrics sink. Every local command run is processed with it, and
        /// processGameCommandInternal returns it instead of collecting real metrics.
        /// </summary>
        private static MetricsData nullMetricsData;
        private PlayerOptions playerOptions;
        /// <summary>
        /// Only the ids of viewed news are saved, by bulletinNewsToJson, and only those are
        /// restored, through setViewedData, when a save loads.
        /// </summary>
        private BulletinNews.NewsList bulletinNews = new BulletinNews.NewsList();
        private LocalAdData localAdData;

        /// <summary>
        /// Command type ids that make postprocessEnqueueCommand mark the queue for immediate
        /// sending. checkCommandQueue then transmits on the next update instead of waiting for its
        /// delay and size thresholds.
        /// </summary>
        protected static List<int> ImmediateCommands = new List<int>() { 310, 404, 400, 410, 406, 301, 324, 1406, 319, 500, 502, 5000, 336, 312, 1404, 1701, 1133, 1703, 1508, 1510 };
        /// <summary>
        /// Command type ids still allowed while visiting another player. For any other type,
        /// commandExecute drops the command without a word and commandValidate reports IS_VISITING.
        /// </summary>
        protected static List<int> VisitableCommands = new List<int>() { 406, 310, 301, 324, 404, 1406, 101, 502, 500, 319, 315, 1123, 1703, 1702 };

        /// <summary>
        /// True while processCommandQueue is replaying a queue, so that enqueueCommand can notice a
        /// command added in the middle of a replay. The earlier value is restored afterwards, so
        /// nested replays unwind to the correct state.
        /// </summary>
        private bool processingActive = false;
        /// <summary>
        /// Each flag is set when the previous response of that kind came back with status 405. The
        /// next request of that kind is then sent as a bare GET without the form data. Any later
        /// response clears the flag again before the status is checked.
        /// </summary>
        private bool authRequestTryGET = false;
        private bool commandRequestTryGET = false;
        /// <summary>
        /// Read at the end of every update, which calls doLogout once this is true.
        /// </summary>
        public bool requiresLogout = false;
        /// <summary>
        /// The one game-server request allowed in flight at a time. While it is non-null,
        /// checkCommandQueue and realPlayerSync send nothing, and onCommandRequest ignores
        /// completions from any other request object.
        /// </summary>
        protected SOLVEDEXWebRequest commandRequest = null;
        /// <summary>
        /// True from overrideCommandQueue until the next command response arrives.
        /// overrideCommandQueueBusy reports it so that a caller can avoid replacing the queue
        /// twice.
        /// </summary>
        protected bool overridingCommandQueue = false;
        /// <summary>
        /// The pending auth request. While it is set, readyAlmost reports false, update skips
        /// player sync and queue sending, and sendActualAuthRequest will not start another.
        /// onAuthResponse clears it.
        /// </summary>
        protected SOLVEDEXWebRequest authRequest = null;
        /// <summary>
        /// Sent as the kick value of the next login request. handleError_KickRequest sets it to -1
        /// when the user chooses to take over an existing session. loadStateFile and every auth or
        /// command response set it back to 0.
        /// </summary>
        protected int kickValue = 0;
        /// <summary>
        /// Versions found in a save whose pending queues must be replayed under its old static data
        /// version. While these differ from the current versions, createAuthRequest reports them as
        /// previous versions. checkCommandQueue sets them to the current versions once the old
        /// queues are gone.
        /// </summary>
        protected int loadedStaticDataVersion = 0;
        protected int loadedClientVersion = 0;

        public void eraseServerForcedCommands()
        {
            serverForcedCommands = null;
        }

        public List<ResponseLaunchCommands> getServerForcedCommands()
        {
            return serverForcedCommands;
        }

        /// <summary>
        /// Creates the list on first use. Batches stay in arrival order, and that is the order in
        /// which update enqueues their commands.
        /// </summary>
        public void addServerForcedCommands(ResponseLaunchCommands commands)
        {
            if (serverForcedCommands == null)
            {
                serverForcedCommands = new List<ResponseLaunchCommands>();
            }
            serverForcedCommands.Add(commands);
        }

        /// <summary>
        /// A purchase held until the backend can take it. update hands it to IAPHandler once static
        /// data exists and no auth request is pending, then clears it so it is bought only once.
        /// </summary>
        public ClientGameMakePurchase delayedPurchase
        {
            get;
            set;
        }

        /// <summary>
        /// These four properties read straight from the active player, so they would throw if no
        /// player has been loaded yet.
        /// </summary>
        public int timeCheated
        {
            get
            {
                return getActivePlayer().cheatTime;
            }
        }

        public ServerTime accountCreation
        {
            get
            {
                return new ServerTime(getActivePlayer().getInfo().getDateCreated());
            }
        }

        public ServerTime sessionStart
        {
            get
            {
                return getActivePlayer().sessionStart;
            }
        }

        public long activeTime
        {
            get
            {
                return getActivePlayer().activeTime;
            }
        }

        public event EventHandler marketupdated;
        public event EventHandler friendsupdated;
        public class MailboxEventArgs : EventArgs
        {
            public MailboxEventArgs(Mailbox m)
            {
                mailbox = m;
            }

            public Mailbox mailbox { get; private set; }
        }

        public class FriendAddedEventArgs : EventArgs
        {
            public FriendAddedEventArgs(Friend f)
            {
                friend = f;
            }

            public Friend friend { get; private set; }
            /// <summary>
            /// Derived from the friend: a null friend means the add failed.
            /// </summary>
            public bool success { get { return friend != null; } }
        }

        public event EventHandler<MailboxEventArgs> mailboxUpdated;
        public event EventHandler mailboxUIUpdated;
        public event EventHandler BulletinUpdated;

        public event EventHandler<FriendAddedEventArgs> friendAdded;
        public event EventHandler AdSegmentDataUpdated;

        /// <summary>
        /// Each trigger method raises its event only when a handler is attached. The plain
        /// EventHandler events pass this object as the sender and null as the arguments.
        /// </summary>
        public void triggerMarketUpdate()
        {
            if (marketupdated != null)
            {
                marketupdated(this, null);
            }
        }

        public void triggerFriendsUpdate()
        {
            if (friendsupdated != null)
            {
                friendsupdated(this, null);
            }
        }

        public void triggerFriendAdded(Friend friend)
        {
            if (friendAdded != null)
            {
                friendAdded(this, new FriendAddedEventArgs(friend));
            }
        }

        public delegate void VisitUpdateDelegate(bool success);
        public event VisitUpdateDelegate visitUpdate;
        public void triggerVisitUpdate(bool visitSuccess)
        {
            if (visitUpdate != null)
            {
                visitUpdate(visitSuccess);
            }
        }

        /// <summary>
        /// Nothing is raised unless a mailboxUIUpdated handler is attached, and that holds even for
        /// a full update. With updateUIOnly set, only mailboxUIUpdated fires. Otherwise only
        /// mailboxUpdated fires, carrying the active player's mailbox.
        /// </summary>
        public void triggerMailboxUpdate(bool updateUIOnly = false)
        {
            if (mailboxUIUpdated != null)
            {
                if (updateUIOnly)
                {
                    mailboxUIUpdated(this, null);
                }
                else if (mailboxUpdated != null)
                {
                    mailboxUpdated(this, new MailboxEventArgs(getActivePlayer().mailbox));
                }
            }
        }

        public void triggerBulletinUpdate()
        {
            if (BulletinUpdated != null)
            {
                BulletinUpdated(this, null);
            }
        }

        public void triggerNewAdSegmentData()
        {
            if (AdSegmentDataUpdated != null)
            {
                AdSegmentDataUpdated(this, null);
            }
        }

        public delegate void MarketPurchaseResponseReceivedDelegate(ResponseMarketBuy_v2 command);
        public event MarketPurchaseResponseReceivedDelegate MarketPurchaseResponseReceived;

        public delegate void SkyboatHelpResponseReceivedDelegate();
        public event SkyboatHelpResponseReceivedDelegate SkyboatHelpResponseReceived;

        public delegate void TokenDataUpdatedDelegate();
        public event TokenDataUpdatedDelegate TokenDataUpdated;

        public delegate void StarChartBoardUpdatedDelegate();
        public event StarChartBoardUpdatedDelegate StarChartBoardUpdated;

        public delegate void CodeEntryResponseReceivedDelegate(List<InventoryEntity> rewards);
        public event CodeEntryResponseReceivedDelegate CodeEntryResponseReceived;

        public delegate void CommandExecutedDelegate(ServerCommand command);
        public event CommandExecutedDelegate CommandExecuted;

        public delegate void IslandLeaderboardResponseReceievedDelegate( LeaderboardData leaderboard );
        public event IslandLeaderboardResponseReceievedDelegate IslandLeaderboardResponseReceived;

        public void triggerMarketPurchaseResponseReceived(ResponseMarketBuy_v2 command)
        {
            if (MarketPurchaseResponseReceived != null)
            {
                MarketPurchaseResponseReceived(command);
            }
        }

        public void triggerSkyboatHelpResponseReceieved()
        {
            if (SkyboatHelpResponseReceived != null)
            {
                SkyboatHelpResponseReceived();
            }
        }

        public void triggerStarChartBoardUpdated()
        {
            if (StarChartBoardUpdated != null)
            {
                StarChartBoardUpdated();
            }
        }

        public void triggerCodeEntryResponseReceived(List<InventoryEntity> rewards)
        {
            if (CodeEntryResponseReceived != null)
            {
                CodeEntryResponseReceived(rewards);
            }
        }

        public void triggerIslandLeaderboardResponseReceived( LeaderboardData leaderboard )
        {
            if ( IslandLeaderboardResponseReceived != null )
            {
                IslandLeaderboardResponseReceived( leaderboard );
            }
        }

        /// <summary>
        /// Builds the singleton. It copies the default attributes, registers with ResetHelper so
        /// that OnReset runs on a game reset, and rereads the overrides. setupResponseMaps then
        /// scans every loaded assembly for response types and handlers. The version ranges chosen
        /// at the end decide which saves loadStateFile accepts and which it discards in favour of a
        /// server sync.
        /// </summary>
        public GameServerState()
        {
            // dataFormat has not been assigned yet at this point, so the client revision is passed
            // as the version for the copy. Both values end up equal because dataFormat is set to
            // the revision below.
            combinedCommandAttribute = currentDefaultAttributes.deepCopy(getClientVersion());
            ResetHelper.Register(this);

            GameServerState.CheckServerOverrideSettings();
            // Created here and kept in a static field, so every instance after a reset shares the
            // latest sink.
            nullMetricsData = new NullMetricsData();
            setupResponseMaps();
            currentQueue.commandErrorCechk(staticData, -1);
            playerOptions = new PlayerOptions();
            bulletinNews.flushNews();
            localAdData = new LocalAdData();
            // Offline, any client revision or data format from 1 upward is accepted. A coupon list
            // with a single offer, stored under key 0, is created locally because no server will
            // send one.
            if (disableServer)
            {
                dataFormat = ClientVersion.Revision;
                supportedClientRevisions = new VersionRange(1, int.MaxValue);
                supportedDataFormats = new VersionRange(1, int.MaxValue);

                couponList = new CouponList();
                Offer defaultCoupon = ScriptableObject.CreateInstance<Offer>();
                defaultCoupon.setDatabaseID(539);
                couponList.addCoupon(0, defaultCoupon);
            }
            else
            {
                dataFormat = ClientVersion.Revision;
                // Online, a save written by a client revision below 10000 or above this build, or
                // in a newer data format, is rejected by loadStateFile and replaced by a server
                // sync. Example: a save from revision 9000 fails the lower bound.
                supportedClientRevisions = new VersionRange(10000, ClientVersion.Revision);
                supportedDataFormats = new VersionRange(1, dataFormat);
            }
        }

        /// <summary>
        /// Data format this build writes. getDataFormatVersion returns it, and the online range of
        /// accepted formats ends at it.
        /// </summary>
        private readonly int dataFormat;//the dataFormat referenced by the client, so that it knows how to interpret json data.
        private readonly VersionRange supportedClientRevisions;//the client version range for which the dataFormat is capable of reading save state data.
        private readonly VersionRange supportedDataFormats;//the range of dataFormat versions that can ber read by the client (it probably doesn't support deprecated ones)

        /// <summary>
        /// Map from response type id to the ResponseData subclass for that id, filled by
        /// setupResponseMaps. createResponse looks up each JSON element's type field here.
        /// </summary>
        private Dictionary<int, Type> responseType = new Dictionary<int, Type>();
        /// <summary>
        /// Map from response type id to the non-public handler method taking that response type.
        /// handleServerResponse invokes the handler by reflection, passing this object as the
        /// instance.
        /// </summary>
        private Dictionary<int, MethodInfo> responseCallback = new Dictionary<int, MethodInfo>();
        /// <summary>
        /// Time of the last local command or transmission. checkCommandQueue measures how long the
        /// queue has waited from this time. It starts out invalid and is set when a save loads.
        /// </summary>
        protected ServerTime lastCommandTime = ServerTime.InvalidTime();

        public static InventoryEntity GetInventoryEntity(int staticItemId = 0, long newCount = 0)
        {
            return new InventoryEntity(staticItemId, newCount);
        }

        public static void ReturnInventoryEntity(InventoryEntity ie)
        {
        }

        public static IList<InventoryEntity> GetInventoryEntityList()
        {
            return new BetterList<InventoryEntity>();
        }
        public static void ReturnInventoryEntityList(IList<InventoryEntity> list, bool returnItems = true)
        {
        }

        /// <summary>
        /// Copies only the id and count of each entry into a new list. An empty input gives an
        /// empty list.
        /// </summary>
        public static IList<InventoryEntity> CloneInventoryList(IList<InventoryEntity> list)
        {
            IList<InventoryEntity> newList = GetInventoryEntityList();

            for (int i = 0; i < list.Count; i++)
            {
                newList.Add(GetInventoryEntity(list[i].getDatabaseID(), list[i].getCount()));
            }

            return newList;
        }

        public CommandAttributes getCombinedCommandAttribute()
        {
            return combinedCommandAttribute;
        }

        /// <summary>
        /// After the base stores the new defaults, the combined copy is either created from them or
        /// has them merged in, so values combined earlier are kept rather than replaced. A login or
        /// an online flush rebuilds the copy from the defaults alone.
        /// </summary>
        public override void internalSetDefaultAttributes(CommandAttributes attributes)
        {
            base.internalSetDefaultAttributes(attributes);
            if (combinedCommandAttribute == null)
            {
                // Created lazily, using the data format version this time, for the case where the
                // constructor's copy does not exist.
                combinedCommandAttribute = currentDefaultAttributes.deepCopy(getDataFormatVersion());
            }
            else
            {
                combinedCommandAttribute.combineAttributes(currentDefaultAttributes);
            }
        }

        /// <summary>
        /// Returns to the player's own home island behind a screen transition. When the screen is
        /// covered, the active and UI players are restored if visiting, input is disabled and the
        /// core island loads. Input is enabled again only when the transition has completed, so
        /// taps during loading are ignored.
        /// </summary>
        public virtual void returnHome()
        {
            getUIPlayer().hiddenObjectState.RemoveAllCrystals();
            IslandTransition transition = new IslandTransition()
            {
                OnScreenObscured = () =>
                {
                    // While visiting, the UI player shows someone else's data. Pointing both
                    // players back at the active player makes the home island load the user's own
                    // state.
                    if (isVisiting())
                    {
                        setPlayer(getActivePlayer());
                        setUiPlayer(getActivePlayer());
                    }
                    GameStateManager.Instance.SetInputEnabled(false);
                    GameStateManager.Instance.LoadIsland(coreIsland().getDatabaseID(), true);
                },
                OnTransitionComplete = () =>
                {
                    GameStateManager.Instance.SetInputEnabled(true);
                }
            };
            Prime31.TransitionKit.TransitionKit.instance.transitionWithDelegate(transition);
        }

        ///CLIENT SPECIFIC AUTH VARIABLES
        const string DEFAULT_SOLVEDEX_AUTH_SERVER_ADDRESS = "https://auth.gamehost.example/auth/api/";

        public const int SOLVEDEX_AUTH_GAME_ID = 9;
        /// <summary>
        /// Storage for the singleton. OnReset sets it to null. The web callbacks compare against it
        /// so that replies reaching a replaced instance are dropped.
        /// </summary>
        protected static GameServerState inst = null;
        /// <summary>
        /// Set by kickUser. When a reset finishes with this true, resetComplete arranges for
        /// showErrorMessage to run, and dismissing that message clears the flag. While it is true,
        /// update stops right after saving.
        /// </summary>
        public static bool loginError = false;
        public static string loginErrorMessage = null;
        public struct LoginInformation
        {
            public string userGameId;
            public string token;
        }

        /// <summary>
        /// Filled from the auth plugin in Init and OnAuthLoginSuccess, and emptied by
        /// handleRequireAuth. HasLoginInformation needs both fields to be non-empty, and it gates
        /// saving, sending requests and most of update.
        /// </summary>
        public LoginInformation loginInformation { get; private set; }

        public bool HasLoginInformation
        {
            get
            {
                return !string.IsNullOrEmpty(loginInformation.userGameId) && !string.IsNullOrEmpty(loginInformation.token);
            }
        }

        /// <summary>
        /// Reads streamingAssets/server.txt as lines of the form key=value. The keys server and
        /// auth, in any letter case, set the two override addresses. Where the path is a URL, the
        /// file is fetched with WWW; elsewhere it is read from disk. A missing or unreadable file
        /// is only logged. Only the text between the first and second '=' is kept, so auth=a=b sets
        /// the override to a, and a line with no '=' sets it to null.
        /// </summary>
        private static void CheckServerOverrideSettings()
        {
            string pathToOverride = Path.Combine(Application.streamingAssetsPath, "server.txt");
            string line = string.Empty;
            try
            {
                if (pathToOverride.Contains("://"))
                {
                    WWW reader = new WWW(pathToOverride);
                    // Busy-waits on the fetch. The calling thread blocks until the download
                    // finishes, and this runs inside both constructors and Init.
                    while (!reader.isDone) { }

                    line = reader.text;
                }
                else
                {
                    line = File.ReadAllText(pathToOverride);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }

            if (!string.IsNullOrEmpty(line))
            {
                StringReader reader = new StringReader(line);
                line = reader.ReadLine();
                while (line != null)
                {
                    // A key with surrounding spaces does not match, because only the letter case
                    // is normalised before comparing.
                    string[] tokens = line.Split('=');
                    string key = tokens[0];
                    string value = tokens.Length > 1 ? tokens[1] : null;

                    if (key.ToLower().Equals("server"))
                    {
                        _serverOverrideAddress = value;
                        Debug.LogFormat("Using Server Override: {0}", _serverOverrideAddress);
                    }
                    else if (key.ToLower().Equals("auth"))
                    {
                        _authOverrideAddress = value;
                        Debug.LogFormat("Using Auth Override: {0}", _authOverrideAddress);
                    }

                    line = reader.ReadLine();
                }
            }
        }

        public static string solvedexAuthServerAddress
        {
            get
            {
                // An empty override counts as no override, so the default address is returned.
                if (string.IsNullOrEmpty(_authOverrideAddress))
                    return DEFAULT_SOLVEDEX_AUTH_SERVER_ADDRESS;

                return _authOverrideAddress;
            }
        }

        const string DEFAULT_SERVER_ADDRESS = "https://dof.gamehost.example/crap-app/";

        public static string serverAddress
        {
            get
            {
                if (string.IsNullOrEmpty(_serverOverrideAddress))
                    return DEFAULT_SERVER_ADDRESS;

                return _serverOverrideAddress;
            }
        }

        /// <summary>
        /// Sorts the server address by substring, in a fixed order: the live host, then dev1, then
        /// dev2, then offline mode, then local. An offline build still pointing at the live host
        /// therefore reports live, not offline.
        /// </summary>
        public static string GameEnvironment
        {
            get
            {
                if (serverAddress.Contains("dof.gamehost.example"))
                    return "live";
                if (serverAddress.Contains("dev1"))
                    return "dev1";
                if (serverAddress.Contains("dev2"))
                    return "dev2";
                if (disableServer)
                    return "offline";
                return "local";
            }
        }

        /// <summary>
        /// Same classification for the auth address, without an offline case.
        /// </summary>
        public static string AuthEnvironment
        {
            get
            {
                if (solvedexAuthServerAddress.Contains("auth.gamehost.example"))
                    return "live";
                if (solvedexAuthServerAddress.Contains("dev1"))
                    return "dev1";
                if (solvedexAuthServerAddress.Contains("dev2"))
                    return "dev2";
                return "local";
            }
        }

        /// <summary>
        /// Built from serverAddress, not from solvedexAuthServerAddress, and cached on first use.
        /// An override read after that first use does not change the cached address.
        /// </summary>
        protected string AuthAddress
        {
            get {
				if(authAddress == null)
				{
					authAddress = serverAddress + "msm2auth";
				}
                return authAddress;
            }
        }

        /// <summary>
        /// Cached the same way. sendCommandRequest posts every command and sync request here.
        /// </summary>
        private string GameAddress
        {
            get
            {
				if(gameAddress == null)
				{
					gameAddress = serverAddress + "msm2rh";
				}
                return gameAddress;
            }
        }

		private string CSRAddress
		{
			get
			{
				if(csrAddress == null)
				{
					csrAddress = serverAddress + "msm2csr";
				}
				return csrAddress;
			}
		}

        public delegate void OnStatusUpdateDelegate(string status, float numerator, float denominator);
        /// <summary>
        /// Static progress callback. update reports the DLC check through it, with 0 for both
        /// numerator and denominator.
        /// </summary>
        public static OnStatusUpdateDelegate OnStatusUpdate;

        /// <summary>
        /// Builds the singleton on first access. After OnReset sets inst to null, the next access
        /// builds a fresh instance. onAuthResponse and onCommandRequest then ignore callbacks
        /// addressed to the old one.
        /// </summary>
        public static GameServerState Instance
        {
            get
            {
                if (inst == null)
                {
                    inst = new GameServerState();
                }
                return inst;
            }
        }

        public static bool InstanceExists
        {
            get
            {
                return inst != null;
            }
        }

        public delegate void StateLoadedHandler();
        /// <summary>
        /// Starts with an empty handler, so Login can raise the event without checking for null.
        /// </summary>
        public event StateLoadedHandler StateLoaded = delegate { };

        /// <summary>
        /// Finds the class registered for the element's type field, creates it with its
        /// parameterless constructor and lets it read the element. An id that is not in the map
        /// gives null, which handleServerResponse logs and skips.
        /// </summary>
        protected ResponseData createResponse(JsonObject json)
        {
            int responseValue = json.getInt("type");
            if (!responseType.ContainsKey(responseValue))
            {
                return null;
            }
            ResponseData response = (ResponseData)Activator.CreateInstance(responseType[responseValue]);
            response.fromJson(json);
            return response;
        }

        /// <summary>
        /// Runs once for each instance. Every concrete ResponseData subclass in every loaded
        /// assembly is created once, only to ask for its response type id. Then each non-public
        /// instance method of the runtime type that takes a single concrete ResponseData subclass
        /// is registered as the handler for that id. Dictionary.Add throws on a repeated id, so the
        /// ids must be unique. Public methods are not picked up, so handlers must be protected or
        /// private.
        /// </summary>
        public void setupResponseMaps()
        {
            //build response data from ResponseResponses
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in asm.GetTypes())
                {
                    if (type.IsSubclassOf(typeof(ResponseData)) && !type.IsAbstract)
                    {
                        ResponseData dataResponses = (ResponseData)Activator.CreateInstance(type);
                        responseType.Add(dataResponses.responseType(), type);
                    }
                }
            }

            //Build callback maps
            var methods = this.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (MethodInfo method in methods)
            {
                if (method.GetParameters().Length == 1 && method.GetParameters()[0].ParameterType.IsSubclassOf(typeof(ResponseData)))
                {
                    if (method.GetParameters()[0].ParameterType.IsAbstract)
                        continue;

                    // A throwaway instance of the parameter type supplies the id that the method
                    // is registered under. The parameter type therefore needs a parameterless
                    // constructor as well.
                    ResponseData dataResponse = (ResponseData)Activator.CreateInstance(method.GetParameters()[0].ParameterType);
                    responseCallback.Add(dataResponse.responseType(), method);
                }
            }
        }

        /// <summary>
        /// Runs a command on the active player. On the front end it first revalidates the command
        /// and only logs anomalies: already executed, never validated and not a response, no offer
        /// attached, or failed validation. None of these stops execution. The command is then
        /// marked as executed and processed with the shared metrics sink, which is also what the
        /// method returns.
        /// </summary>
        protected override MetricsData processGameCommandInternal(ServerCommand command)
        {
            if (isForFrontEnd)
            {
                // The validated flag is read before valid() is called again, because that call may
                // change the flag.
                bool commandPreviouslyInvalided = command.validated;
                ServerCommand.ValidationCode validationResult = command.valid(getActivePlayer());
                if (command.executed)
                {
                    debugPrintWarningCommand("DOUBLE-EXECUTED command has response: {0} from command: {1}", validationResult, command.toJson().toString());
                }
                else if (!commandPreviouslyInvalided
                    && validationResult != ServerCommand.ValidationCode.IS_RESPONSE)
                {
                    debugPrintWarningCommand("UN-VALIDATED command has response: {0} from command: {1}", validationResult, command.toJson().toString());
                }
                else if (command.OfferId == -1)
                {
                    debugPrintWarningCommand("NO-OFFER command has response: {0} from command: {1}", validationResult, command.toJson().toString());
                }
                else if (validationResult != ServerCommand.ValidationCode.SUCCESS
                    && validationResult != ServerCommand.ValidationCode.IS_RESPONSE)
                {
                    debugPrintWarningCommand("CHEATER: {0} from command: {1}", validationResult, command.toJson().toString());
                }
            }
            // Set before processing, so that a second pass through this method is reported as a
            // double execution.
            command.executed = true;
            command.internalProcess(getActivePlayer(), nullMetricsData);
            return nullMetricsData;
        }

        /// <summary>
        /// Collects finished quests, then finished achievements. For the first one that is done,
        /// lacks static property 2, validates with its best offer and is not the current tutorial,
        /// a collect command is run and the method returns. Only one item is collected per call.
        /// enqueueCommand ends in postprocessEnqueueCommand, which calls this method again, so the
        /// chain continues until nothing collectable is left.
        /// </summary>
        public void checkInvisibleQuests()
        {
            var activeQuests = getActivePlayer().getActiveQuests();
            for (int i = 0; i < activeQuests.Count; i++)
            {
                var quest = activeQuests[i];
                if (quest.IsDone)
                {
                    ServerCommand command = questCollect(quest);
                    Offer offer = findBestOffer(command);
                    // The offer is applied before validating, because validation can depend on the
                    // offer attached to the command.
                    applyOffer(command, offer);

                    if (!quest.getStaticQuest().hasProperty(2)
                        && isValidCommand(command)
                        && quest != questManager.CurrentTutorial)
                    {
                        commandExecute(command);
                        return;
                    }
                }
            }

            var achievements = getActivePlayer().getActiveAchievements();
            for (int i = 0; i < achievements.Count; i++)
            {
                var achievement = achievements[i];
                if (achievement.IsDone)
                {
                    ServerCommand command = achievementCollect(achievement);
                    Offer offer = findBestOffer(command);
                    applyOffer(command, offer);

                    if (!achievement.getStaticQuest().hasProperty(2)
                        && isValidCommand(command)
                        && achievement != questManager.CurrentTutorial)
                    {
                        commandExecute(command);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Compares the player's level before and after the base check. On a change, in the front
        /// end, it resyncs the UI, marks local data dirty, may queue the rating menu and forces the
        /// queue to send now. Example: going from level 9 to 10 queues the rating menu unless
        /// RateRevision already equals this revision; going from 10 to 11 never does.
        /// </summary>
        public override void checkPlayerLevel()
        {
            int oldLevel = getActivePlayer().getLevel();
            base.checkPlayerLevel();
            int newLevel = getActivePlayer().getLevel();
            if (newLevel != oldLevel && isForFrontEnd)
            {
                GameStateManager.Instance.SyncUI(true);
                Instance.setDirtyLocal();

                // asks for a rating every fifth level unless this revision was already rated
                if (ClientVersion.Revision != getPlayerOptions().RateRevision && newLevel % 5 == 0)
                {
                    UIManager.Instance.QueueMenu("menu_rategame", UIManager.Instance.frontPopupRoot);
                }
                // A level change is pushed to the server without waiting for the queue thresholds.
                internalForceCommandsNow();
            }
        }

        public string getUIUserId()
        {
            if (getUIPlayer() != null)
                return getUIPlayer().getInfo().getUserId();
            return null;
        }

        public string getActiveUserId()
        {
            if (getActivePlayer() != null)
                return getActivePlayer().getInfo().getUserId();
            return null;
        }

        /// <summary>
        /// Falls back to STATIC_USER_ID when there is no login, so the metrics code always has an
        /// id to send.
        /// </summary>
        public string userGameID
        {
            get
            {
                return !string.IsNullOrEmpty(loginInformation.userGameId) ? loginInformation.userGameId : STATIC_USER_ID;
            }
        }

        public PlayerOptions getPlayerOptions()
        {
            return playerOptions;
        }

        public BulletinNews.NewsList getBulletinNews()
        {
            return bulletinNews;
        }
        /// <summary>
        /// Provides a JSON object that contains the serialized form of this user's options. Does nothing if options is not initialized.
        /// </summary>
        private JsonObject playerOptionsToJson()
        {
            return addPlayerOptionsToJson(JsonFactory.createObjectBuilder()).build();
        }

        /// <summary>
        /// Adds this user's options to a JSON object.
        /// </summary>
        private JsonObjectBuilder addPlayerOptionsToJson(JsonObjectBuilder json)
        {
            if (playerOptions != null)
                json.add(OPTIONS_KEY, playerOptions.toJson());
            return json;
        }

        /// <summary>
        /// Wraps only the viewed ids under BULLETIN_KEY. fromJson unwraps that same key again after
        /// loadStateFile has nested the file under it.
        /// </summary>
        private JsonObject bulletinNewsToJson()
        {
            JsonObjectBuilder json = JsonFactory.createObjectBuilder();

            json.add(BULLETIN_KEY, bulletinNews.ViewedIdstoJson());

            return json.build();
        }

        /// <summary>
        /// Session metrics are global static data rather than per player. They are written from
        /// MSMSessionMetrics and read back into it by fromJson.
        /// </summary>
        private JsonObject sessionMetricsToJson()
        {
            return MSMSessionMetrics.toJson();
        }

        private JsonObject localAdDataToJson()
        {
            return localAdData.toJson();
        }

        /// <summary>
        /// The three display getters read from the UI player, which may be a visited player. Each
        /// returns an empty string when no player is loaded.
        /// </summary>
        public string getDisplayName()
        {
            if (getUIPlayer() != null)
            {
                return getUIPlayer().getDisplayName();
            }
            else
            {
                return string.Empty;
            }
        }

        public string getDisplayMessage()
        {
            if (getUIPlayer() != null)
            {
                return getUIPlayer().getDisplayMessage();
            }
            else
            {
                return string.Empty;
            }
        }

        public string getDisplayImage()
        {
            if (getUIPlayer() != null)
            {
                return getUIPlayer().getDisplayImage();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Defaults to level 1 while no UI player is loaded.
        /// </summary>
        public override int getPlayerLevel()
        {
            if (getUIPlayer() != null)
            {
                return getUIPlayer().getLevel();
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Count of one item in the UI player's inventory. Returns 0 when there is no UI player or
        /// no entry for the item.
        /// </summary>
        public long getPlayerItem(int databaseId)
        {
            if (getUIPlayer() != null)
            {
                InventoryEntity itemEntity = getUIPlayer().getInventory().hasItem(databaseId);
                if (itemEntity != null)
                    return itemEntity.getCount();
            }
            return 0;
        }

        public AdData.AdSegmentData getAdSegmentData()
        {
            if (getActivePlayer() != null)
                return getActivePlayer().getAdSegmentData();

            return null;
        }

        public LocalAdData getLocalAdData()
        {
            return localAdData;
        }

        /// <summary>
        /// These getters return fixed marker strings instead of null when no UI player is loaded.
        /// </summary>
        public override string getPlayerFriendCode()
        {
            if (getUIPlayer() != null)
            {
                return getUIPlayer().getFriendCode();
            }
            else return "MISSING_PLAYER";
        }

        public override string getPlayerUserID()
        {
            if (getUIPlayer() != null)
            {
                return getUIPlayer().getUserId();
            }
            else return "MISSING_USER_ID";
        }

        public string getFacebookId()
        {
            if (getUIPlayer() != null)
            {
                return getUIPlayer().getFacebookId();
            }
            else return string.Empty;
        }

        /// <summary>
        /// Without a set, reads the account-wide tutorial flag on the active player. With a set,
        /// asks the set itself, ignoring the player.
        /// </summary>
        public bool getPlayerTutorialComplete(TutorialSet tutorialSet = null)
        {
            if (tutorialSet == null)
                return getActivePlayer().getInfo().getTutorialComplete();
            else
                return tutorialSet.IsComplete();
        }

        public HiddenObjectState getPlayerHiddenObjectState()
        {
            return getPlayerHiddenObjectState(getUIPlayer());
        }

        public HiddenObjectState getPlayerHiddenObjectState(PlayerState playerState)
        {
            return playerState.hiddenObjectState;
        }

        /// <summary>
        /// Both overrides check that a UI player exists before deferring to the base, and return 0
        /// while none is loaded.
        /// </summary>
        public override long getActiveTime()
        {
            if (getUIPlayer() != null)
            {
                return base.getActiveTime();
            }
            return 0;
        }

        public override long getDateCreated()
        {
            if (getUIPlayer() != null)
            {
                return base.getDateCreated();
            }
            return 0;
        }

        /// <summary>
        /// Reads accountInfo.txt from the pack. If the file is there and names a current account
        /// whose state.sav parses and whose folder exists, gss receives a PlayerInfo read from that
        /// account's playerInfo.sav, using the client version stored in state.sav. If the file
        /// cannot be opened, a metric is sent and the SecureStorage entry is tried instead; that
        /// path gives an AccountInfo but loads no PlayerInfo. Returns null when neither source has
        /// data.
        /// </summary>
        public static AccountInfo LoadAccountInfo(GameServerState gss)
        {
            AccountInfo data = null;

            string jsonString = null;
            // The using statement tolerates a null stream, and a null stream is the path taken
            // when the file is missing.
            using (var stream = VFS.OpenFile(String.Format("{0}:{1}", packName, accountFileName), System.IO.FileMode.Open))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        jsonString = reader.ReadToEnd();
                    }
                }
                else
                {
                    SendMetricEvent("file_load_fail", "filename", String.Format("{0}:{1}", packName, accountFileName));
                }
            }

            if (jsonString != null)
            {
                JsonReader jsonReader = JsonReader.createReader(jsonString);
                data = new AccountInfo(jsonReader.readObject());
                debugPrintCommand("found account current?: {0}", data.currentAccount != null);
                if (data.currentAccount != null)
                {
                    string folderName = data.currentAccount.getUserGameId();

                    JsonObject playerState = loadDataFromFile(folderName, STATE_FILE);
                    if (playerState != null)
                    {
                        // The player info file is interpreted with the version recorded in
                        // state.sav, not with this build's version.
                        int clientVersion = playerState.getInt(CLIENT_VERSION_KEY);

                        if (VFS.Exists(String.Format("{0}:{1}", packName, folderName), true))
                        {
                            JsonObject playerInfoState = loadDataFromFile(folderName, PLAYER_INFO_FILE);
                            if (gss != null)
                            {
                                gss.curPlayerInfo = new PlayerInfo(clientVersion, playerInfoState);
                                debugPrintCommand("Loaded current account Player Info: {0} level: {1} created: {2}", gss.curPlayerInfo.getUserGameId(), gss.curPlayerInfo.getLevel(), gss.curPlayerInfo.getDateCreated());
                            }
                        }
                    }
                }
            }
            else
            {
                debugPrintCommand("accountInfo.txt empty");
                data = null;

                if (SecureStorage.hasProperties(SECURE_STORAGE_ACCOUNT_INFO_KEY))
                {
                    debugPrintCommand("found accountInfo in secure storage");
                    var secureInfo = SecureStorage.getProperties(SECURE_STORAGE_ACCOUNT_INFO_KEY);

                    string accountInfoString = null;

                    // A property set can exist without the expected entry. That case is reported
                    // as a separate account_info_fail metric, and the method returns null.
                    if (secureInfo.TryGetValue(SECURE_STORAGE_ACCOUNT_INFO_KEY, out accountInfoString))
                    {
                        JsonReader secureReader = JsonReader.createReader(accountInfoString);
                        data = new AccountInfo(secureReader.readObject());
                    }
                    else
                    {
                        SendMetricEvent("account_info_fail", "key", SECURE_STORAGE_ACCOUNT_INFO_KEY, "type", "old");
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Builds the device descriptor once, including the advertising id. createAuthRequest and
        /// LoadPreset call this before every request, so device is always set when a request is
        /// sent.
        /// </summary>
        protected void checkHardwareInfo()
        {
            if (device == null)
            {
                device = new AuthDevice(Device.getDeviceId(), Device.getDeviceType(), new Dictionary<string, string> { { "advertising_id", Device.getDeviceAdId() } });
            }
        }

        /// <summary>
        /// With login information, loads the user's save through Login and returns true. Online
        /// without it, it still calls Login, which loads STATIC_USER_ID, when no auth request is
        /// pending, and returns false. Offline without login information it does nothing and
        /// returns false.
        /// </summary>
        private bool checkAccountInfo()
        {
            if (HasLoginInformation)
            {
                Login();
                return true;
            }
            else if (!disableServer)
            {
                if (authRequest == null)
                {
                    Login();
                }
            }
            return false;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input. realPlayerSync sends the result as the checksum of
        /// the expected server state.
        /// </summary>
        public override string md5(string data)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] toBytes = UTF8Encoding.UTF8.GetBytes(data);
            byte[] result = md5.ComputeHash(toBytes);
            return UTF8Encoding.UTF8.GetString(result);
        }

        public static void debugPrintCommand(string data, params object[] args)
        {
        }

        public static void debugPrintWarningCommand(string data, params object[] args)
        {
        }

        public static void debugPrintErrorCommand(string data, params object[] args)
        {
        }

        /// <summary>
        /// Full readiness adds the backendPaused check on top of readyAlmost.
        /// </summary>
        public bool ready()
        {
            return readyAlmost() && !backendPaused;
        }

        /// <summary>
        /// False while static data or the active player is missing, while an auth request is out,
        /// or while a player sync or an outdated-command sync is pending. Online it also needs a
        /// user id and an auth session.
        /// </summary>
        public bool readyAlmost()
        {
            if (staticData == null)
            {
                return false;
            }
            if (getActivePlayer() == null
                || (!disableServer && string.IsNullOrEmpty(getActivePlayer().getUserId()))
                || authRequest != null
                || needPlayerSync
                || attemptSyncOutdatedCommands
                || (!disableServer && authSession == null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Subscribes to the auth plugin's login success, error and logout events. If the plugin
        /// already reports a session, its id and token are copied at once. Finally it creates both
        /// connection status objects, which update compares every frame. resetState and doLogout
        /// unsubscribe the same handlers, so Init must run again after a reset for events to
        /// arrive.
        /// </summary>
        public void Init()
        {
            SOLVEDEXAuth.Instance.Plugin.OnLoginSuccess += OnAuthLoginSuccess;
            SOLVEDEXAuth.Instance.Plugin.OnLoginError += OnAuthLoginError;
            SOLVEDEXAuth.Instance.Plugin.OnLogout += OnAuthLogout;

            if (SOLVEDEXAuth.Instance.IsLoggedIn)
            {
                loginInformation = new LoginInformation() 
                {
                    userGameId = SOLVEDEXAuth.Instance.UserGameId,
                    token = SOLVEDEXAuth.Instance.Token,
                };
            }

            CheckServerOverrideSettings();
            connectionStatus = new ConnectionStatus();
            mostRecent = new ConnectionStatus();
        }

        /// <summary>
        /// Builds static data from runtime data, then runs the same two post-load passes as
        /// loadStaticData and the queue check against the new data.
        /// </summary>
        public void gatherStaticData(int staticDataVersion)
        {
            //create game static
            staticData = GameStaticState.BuildFromDataRuntime();
            staticData.checkVersionAvailability();
            staticData.hackItemLevelsFromRecipes();
            currentQueue.commandErrorCechk(staticData, -1);
        }

        /// <summary>
        /// Folder to save into: the user game id when logged in, STATIC_USER_ID offline, and null
        /// otherwise. A null folder makes saveState return without writing until login information
        /// arrives.
        /// </summary>
        private string playerSaveFileName()
        {
            if (!HasLoginInformation)
            {
                if (disableServer)
                {
                    return STATIC_USER_ID;
                }
                return null;
            }
            return loginInformation.userGameId;
        }

        /// <summary>
        /// Only loads the local save and raises StateLoaded. The server session is set up later,
        /// when checkAuthSession sends makeAuthSession's request.
        /// </summary>
        public void Login()
        {
            if (load_player_state)
            {
                if (HasLoginInformation)
                {
                    loadState(playerSaveFileName());
                }
                else
                {
                    loadState(STATIC_USER_ID);
                }
            }
            else
            {
                loadState(STATIC_USER_ID);
            }

            StateLoaded();
        }

        public void awake()
        {
            Init();
        }

        /// <summary>
        /// Notification handler. Clearing loginError lets update continue past its early return.
        /// </summary>
        public static void retryAuthError(NotificationScript notification)
        {
            loginError = false;
        }

        /// <summary>
        /// Dismissing the auth failure notice unsubscribes this handler, unpauses the backend and
        /// zeroes both retry counters, so the next update may try auth again.
        /// </summary>
        private void solvedexAuth_NotificationDismissed(NotificationScript sender)
        {
            sender.NotificationDismissed -= solvedexAuth_NotificationDismissed;
            backendPaused = false;
            authRequestReattempts = 0;
            connectionStatus.retryCount = 0;
        }

        /// <summary>
        /// Consecutive failed auth responses. At 3, onAuthResponse shows a notice and pauses the
        /// backend until the notice is dismissed.
        /// </summary>
        protected int authRequestReattempts = 0;

        /// <summary>
        /// Asks for a full state download from the server. It is set when the local save is
        /// missing, unreadable or from an unsupported version, and when commands are rejected.
        /// checkPlayerSync acts on it.
        /// </summary>
        protected bool needPlayerSync = false;
        /// <summary>
        /// Set when a save with pending queues was made under a different static data version.
        /// checkCommandQueue first sends those queues as they are, and only once they are gone
        /// updates the versions and forces a new login.
        /// </summary>
        protected bool attemptSyncOutdatedCommands = false;

        protected bool deleteCurrentAccount = false;
        protected bool checkedForAuthAccounts = false;

        /// <summary>
        /// Indicats waitting for initial ui interaction: creating a new account, logging in, or accepting a temp account.
        /// </summary>
        protected bool waitForUserLoginInput = false;
        /// <summary>
        /// A silent login is in route.
        /// </summary>
        protected bool waitForSilentLogin = false;

        /// <summary>
        /// Static, so it survives the swap to a new instance. It is true from resetState until
        /// ResetHelper calls resetComplete, and while it is true both update and resetState return
        /// at once.
        /// </summary>
        protected static bool isGameResetting = false;

        /// <summary>
        /// Set while an error notice or the already-logged-in popup waits for the user. update does
        /// nothing but save, and ready reports false, until a dismissal handler clears it.
        /// </summary>
        public bool backendPaused = false;

        public enum UserLoginReponse
        {
            NONE,
            CREATE_NEW,
            BIND,
            CONTINUE_ANON,
            CONTINUE_GC,
            CONTINUE_GP,
            CONTINUE_AMAZON,
        };

        protected UserLoginReponse userLoginResponse = UserLoginReponse.NONE;

        protected static bool forceLoginOptions = false;

        /// <summary>
        /// Player info for the current account, read from disk. getCurrentAccountPlayerInfo returns
        /// it while no active player exists.
        /// </summary>
        protected PlayerInfo curPlayerInfo = null;
        protected bool accountSelected = false;
        protected Game.Shared.AuthDevice device = null;
        protected Game.Shared.AuthSession authSession = null;
        protected ConnectionStatus connectionStatus = null;
        /// <summary>connection status copy to test if we need to do something</summary>
        protected ConnectionStatus mostRecent = null;
        /// <summary>
        /// Null until a DLC sync response arrives. While it is null, update keeps asking for it and
        /// does nothing else.
        /// </summary>
        protected Game.Shared.ResponseDLCSync dlcAvailability = null;
        /// <summary>
        /// Flags read by saveState. A dirty snapshot rewrites every file; otherwise only the
        /// flagged parts are written. Each save method clears its own flag.
        /// </summary>
        private bool dirtyCommandQueue = false;
        private bool dirtySnapshot = false;
        private bool dirtyPrimary = false;
        private bool dirtyLocalData = false;
        private bool dirtySessionData = false;
        private bool dirtyAdData = false;
        private bool dirtyPlayerSessionInfo = false;

        public ResponseDLCSync getDLCAvailability()
        {
            return dlcAvailability;
        }

        private void checkDLCVersion()
        {
            if (dlcAvailability == null)
            {
                askServerAboutDLC();
            }
        }

        /// <summary>
        /// Starting point once data is available: builds static data, then loads the save and logs
        /// in with whatever the auth plugin has supplied.
        /// </summary>
        public void AllDataReady(int staticDataVersion)
        {
            gatherStaticData(staticDataVersion);
            checkAccountInfo();
        }

        public void requestDLC(int currentStaticDataVersion)
        {
            checkDLCVersion();
        }

        /// <summary>
        /// Per-frame driver, and the order of its steps matters. Saving runs first, even when
        /// paused or logged out. Nothing else runs without login, and nothing past the DLC check
        /// runs until dlcAvailability is known. After that it tracks connection changes, advances
        /// the frame time and enqueues automatic commands. While no auth request is pending it then
        /// syncs the player, releases a delayed purchase and decides whether to send the queue.
        /// Last come logout and the base update.
        /// </summary>
        public override void update()
        {
            if (isGameResetting)
            {
                return;
            }

            // Runs every frame. saveState writes only what the dirty flags mark, so an update with
            // no changes writes nothing.
            checkSaveStateDirty();

            if (backendPaused || !HasLoginInformation || loginError)
            {
                return;
            }

            if (dlcAvailability == null)
            {
                if (OnStatusUpdate != null)
                {
                    OnStatusUpdate("LOADING_CHECK_DLC_AVAILABILITY", 0f, 0f);
                }
                checkDLCVersion();
                // Offline, askServerAboutDLC has already passed a locally built response through
                // handleServerResponse. This version 1 response covers only the case where that
                // did not set dlcAvailability.
                if (dlcAvailability == null && disableServer)
                {
                    dlcAvailability = new ResponseDLCSync();
                    dlcAvailability.minVersion = 1;
                    dlcAvailability.versionId = 1;
                    dlcAvailability.dlcAddress = null;
                }
                // Returns even when availability was just set, so the rest of update first runs on
                // the next frame.
                return;
            }

            // The elapsed time from the copy's login time to the live one is positive only when a
            // newer login happened since the previous frame.
            if (mostRecent.lastLogin.elapsedSeconds(connectionStatus.lastLogin) > 0)
            {
                debugPrintCommand("a login happened");
                connectionStatus.statusChanged();
            }
            if (connectionStatus.timeToWait() != mostRecent.timeToWait())
            {
                debugPrintCommand("delay latency changed to {0}", connectionStatus.timeToWait());
                connectionStatus.statusChanged();
            }
            // Copies the compared fields, so the next frame reacts only to new changes.
            mostRecent.lastResponse = connectionStatus.lastResponse;
            mostRecent.lastSend = connectionStatus.lastSend;
            mostRecent.retryCount = connectionStatus.retryCount;
            mostRecent.lastLogin = connectionStatus.lastLogin;

            updateFrameTime(internalNowServerTime());

            // When the voter box can reset at the current time, a reset command is built, given
            // its best offer and enqueued only if it validates. The automatic commands below
            // follow the same build, offer, validate and enqueue pattern.
            if (getActivePlayer() != null && getActivePlayer().getVoterBox().checkCanReset(Instance.getTime()))
            {
                ServerCommand resetVotes = new GameResetVoteBox(Instance.getTime());
                applyOffer(resetVotes, findBestOffer(resetVotes));
                if (commandValidate(resetVotes) == ServerCommand.ValidationCode.SUCCESS)
                {
                    enqueueCommand(resetVotes);
                }
            }

            if (getActivePlayer() != null && getActivePlayer().getEscrow() != null)
            {
                Inventory escrow = getActivePlayer().getEscrow();
                List<InventoryEntity> escrowItems = escrow.getItemList();
                // Each escrow entry with a positive count gets its own collect command for its
                // whole count. Empty entries are left alone.
                for (int i = 0; i < escrowItems.Count; i++)
                {
                    InventoryEntity item = escrowItems[i];
                    if (item.getCount() > 0)
                    {
                        ServerCommand escrowCollect = new ClientGameEscrowCollect(Instance.getTime(), item.getDatabaseID(), (int)item.getCount());
                        applyOffer(escrowCollect, findBestOffer(escrowCollect));
                        if (commandValidate(escrowCollect) == ServerCommand.ValidationCode.SUCCESS)
                        {
                            enqueueCommand(escrowCollect);
                        }
                    }
                }
            }

            // Finds the newest token timestamp. A collect command carrying that timestamp is sent
            // only when it is later than the last collected time. TokenDataUpdated is raised in
            // that case even if the command failed validation.
            if (getActivePlayer() != null && getActivePlayer().tokenBox != null && getActivePlayer().tokenBox.getTokenDictionary().Count > 0)
            {
                ServerTime latestToken = getActivePlayer().latestTokenCollected;
                foreach (var token in getActivePlayer().tokenBox.tokens)
                {
                    if (token.timestamp.isAfter(latestToken))
                    {
                        latestToken = token.timestamp;
                    }
                }

                if (latestToken.isAfter(getActivePlayer().latestTokenCollected))
                {
                    ServerCommand tokensCollect = new GameTokensCollect(Instance.getTime(), latestToken);
                    applyOffer(tokensCollect, findBestOffer(tokensCollect));
                    if (commandValidate(tokensCollect) == ServerCommand.ValidationCode.SUCCESS)
                    {
                        enqueueCommand(tokensCollect);
                    }

                    if (TokenDataUpdated != null)
                    {
                        TokenDataUpdated();
                    }
                }
            }

            // Replays each server-forced batch in arrival order. Commands without a valid time are
            // stamped with the current time. When a command fails validation, mode 0 skips just
            // that command and mode 1 drops the rest of that batch; any other mode enqueues the
            // command anyway.
            if (getActivePlayer() != null && getServerForcedCommands() != null)
            {
                List<ResponseLaunchCommands> forcedCommands = getServerForcedCommands();
                foreach (ResponseLaunchCommands launch in forcedCommands)
                {
                    foreach (ServerCommand forced in launch.commands.commands())
                    {
                        if (!forced.When.isValid())
                        {
                            forced.internalSetWhen(getTime());
                        }

                        if (commandValidate(forced) != ServerCommand.ValidationCode.SUCCESS)
                        {
                            if (launch.mode == 0)
                            {
                                continue;
                            }
                            if (launch.mode == 1)
                            {
                                break;
                            }
                        }

                        enqueueCommand(forced);
                    }
                }
                // Cleared after the loop, so every batch is applied exactly once.
                eraseServerForcedCommands();
            }

            // When the level has changed since it was last seen, each core-island grid the player
            // lacks and whose unlock level has been reached gets an add-grid command. Example: on
            // reaching level 6, every missing grid with UnlockAtLevel 6 or lower is added.
            if (getActivePlayer() != null && getActivePlayer().getLevel() != getActivePlayer().mostRecentLevel)
            {
                IslandStatic coreIslandStatic = Instance.getStaticData().getPlayerStaticState().getCoreIsland();
                foreach (GridStatic grid in coreIslandStatic.Grids)
                {
                    if (getActivePlayer().getIslandByID(coreIslandStatic.getDatabaseID()).getGridByID(grid.gridId) == null
                        && getActivePlayer().getLevel() >= grid.UnlockAtLevel)
                    {
                        ServerCommand gridCommand = addGrid(coreIslandStatic.getDatabaseID(), grid.gridId);
                        applyOffer(gridCommand, findBestOffer(gridCommand));
                        if (commandValidate(gridCommand) == ServerCommand.ValidationCode.SUCCESS)
                        {
                            enqueueCommand(gridCommand);
                        }
                    }
                }
                // Recording the level makes the grid scan run once per level change rather than
                // every frame.
                getActivePlayer().mostRecentLevel = getActivePlayer().getLevel();
                GameStateManager.Instance.SyncUI(true);
            }

            // Needs static data and no pending auth request. The sync check runs first, so queues
            // are not sent for a player that is about to be replaced.
            if (staticData != null && authRequest == null)
            {
                checkPlayerSync();

                if (delayedPurchase != null)
                {
                    // Sent to the purchase handler here rather than when the purchase was
                    // requested, which puts it after the sync check in the same frame.
                    SingletonBehaviour<IAPHandler>.Instance.Purchase(delayedPurchase);
                    delayedPurchase = null;
                }

                checkCommandQueue();
            }

            if (requiresLogout)
            {
                doLogout();
            }

            base.update();
        }

        /// <summary>
        /// Prefers the live player's info, then the info read from disk. Returns null when neither
        /// exists.
        /// </summary>
        public PlayerInfo getCurrentAccountPlayerInfo()
        {
            if (getActivePlayer() != null)
            {
                return getActivePlayer().getInfo();
            }
            if (curPlayerInfo != null)
            {
                return curPlayerInfo;
            }
            return null;
        }

        /// <summary>
        /// Reads staticData.sav from the pack, rebuilds GameStaticState with version -1 and runs
        /// the same two post-load passes as gatherStaticData.
        /// </summary>
        public void loadStaticData()
        {
            string jsonString;
            using (var stream = VFS.OpenFile(String.Format("{0}:{1}", packName, staticFileName), System.IO.FileMode.Open))
            {
                using (var reader = new StreamReader(stream))
                {
                    jsonString = reader.ReadToEnd();
                }
            }
            debugPrintCommand("loading static data from file: {0}", staticFileName);
            JsonReader jsonReader = JsonReader.createReader(jsonString);
            JsonObject json = jsonReader.readObject();
            staticData = new GameStaticState(-1, json);
            staticData.checkVersionAvailability();
            staticData.hackItemLevelsFromRecipes();
        }

        /// <summary>
        /// Create mode replaces any earlier copy. loadStaticData reads the same path back.
        /// </summary>
        public void saveStaticData()
        {
            string jsonString = staticData.toJson().toString();
            using (var stream = VFS.OpenFile(String.Format("{0}:{1}", packName, staticFileName), System.IO.FileMode.Create))
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(jsonString);
                }
            }
            debugPrintCommand("storing static data to file: {0}", staticFileName);
        }

        public static void clearSecureStorage()
        {
            if (SecureStorage.hasProperties(SECURE_STORAGE_ACCOUNT_INFO_KEY))
            {
                SecureStorage.removeProperties(SECURE_STORAGE_ACCOUNT_INFO_KEY);
            }
        }

        /// <summary>
        /// Tears down session state and reloads the scene. It saves first, then resets the session
        /// counters and drops both players, the snapshot, both queues, the auth session, the
        /// pending request references and the DLC info. It unsubscribes from the auth plugin and
        /// sets isGameResetting before ResetHelper swaps scenes. Because the request references are
        /// dropped, late callbacks fail the reference checks in the response handlers.
        /// </summary>
        public void resetState()
        {
            if (isGameResetting)
            {
                return;
            }
            // Saves while the snapshot and login information still exist. Once the fields below
            // are cleared, there is nothing left to write.
            checkSaveStateDirty();

            this.currentSequenceIndex = 0;
            this.currentSessionIndex = 0;
            this.currentSessionId = string.Empty;

            checkedForAuthAccounts = false;
            setPlayer(null);
            setUiPlayer(null);
            lastSaveSnapshot = null;
            currentQueue = null;
            lastSavedQueue = null;

            accountSelected = false;
            authSession = null;
            authRequest = null;
            commandRequest = null;
            dlcAvailability = null;
            setUserLoginResponse(UserLoginReponse.NONE);

            SOLVEDEXAuth.Instance.Plugin.OnLoginSuccess -= OnAuthLoginSuccess;
            SOLVEDEXAuth.Instance.Plugin.OnLoginError -= OnAuthLoginError;
            SOLVEDEXAuth.Instance.Plugin.OnLogout -= OnAuthLogout;

            isGameResetting = true;

            // OnReset, reached through ResetHelper, sets the singleton to null, and resetComplete
            // clears isGameResetting when the swap finishes.
            ResetHelper.Reset("Empty", "MainGame", resetComplete);
        }

        /// <summary>
        /// Runs once when the UI finishes starting, and unsubscribes itself first so it does not
        /// run again. It shows the login notification with loginErrorMessage, or a generic text key
        /// when there is no message. Dismissing the notification clears loginError.
        /// </summary>
        public static void showErrorMessage()
        {
            debugPrintCommand("show error message");
            UIManager.OnStartComplete -= showErrorMessage;
            GameObject menu = UIManager.Instance.PushMenu("menu_login_notification", UIManager.Instance.frontPopupRoot);
            var notification = menu.GetComponent<NotificationScript>();

            if (loginErrorMessage == null)
            {
                notification.Init("GENERIC_LOGIN_ERROR_MESSAGE");
            }
            else
            {
                notification.Init(loginErrorMessage);
            }

            notification.NotificationDismissed += retryAuthError;
        }

        /// <summary>
        /// Called when ResetHelper finishes. With a pending login error, the message is deferred
        /// until the new UI reports that it has started.
        /// </summary>
        public static void resetComplete()
        {
            debugPrintCommand("resetComplete");
            isGameResetting = false;
            if (loginError)
            {
                UIManager.OnStartComplete += showErrorMessage;
            }
        }

        /// <summary>
        /// Example: user abc and file state.sav give playerState:abc/state.sav. Here the path only
        /// labels failure metrics.
        /// </summary>
        private static string filePath(string userGameId, string file)
        {
            return String.Format("{0}:{1}/{2}", packName, userGameId, file);
        }

        public void loadState(string userGameId)
        {
            loadStateFile(userGameId);
        }

        /// <summary>
        /// Rebuilds all in-memory state from one save folder. state.sav is read first, and its
        /// client version and data format decide whether the other files are read at all; coupons
        /// are mandatory. The other files are joined into one JSON object for fromJson. Any gap or
        /// failure sets needPlayerSync, and fromJson then runs with null to start from a blank
        /// state. Afterwards, a version mismatch either schedules the old queues for sending or
        /// stamps the current versions onto both player copies.
        /// </summary>
        public void loadStateFile(string folderName)
        {
            kickValue = 0;
            debugPrintCommand("loading player data from folder: {0}", folderName);
            JsonObject jsonObject = null;
            // Defaults to the current revision, so a missing or rejected save is read as current
            // data.
            int dataFormatVersion = getClientVersion();
            int savedStaticDataVersion = 0;
            int fileDataFormat = 0;
            if (VFS.Exists(String.Format("{0}:{1}", packName, folderName), true))
            {
                JsonObjectBuilder allDataBuilder = JsonFactory.createObjectBuilder();


                var playerState = loadDataFromFile(folderName, STATE_FILE);
                if (playerState == null)
                {
                    needPlayerSync = true;
                }
                else
                {
                    dataFormatVersion = playerState.getInt(CLIENT_VERSION_KEY);//Note we are reading version data from the core state file, but interpreting most files in the context of it.
                    savedStaticDataVersion = playerState.getInt(STATIC_DATA_VERSION_KEY);
                    fileDataFormat = supportedDataFormats.min;
                    if (playerState.containsKey(DATA_FORMAT_VERSION_KEY))
                    {//Note we are reading version data from the core state file, but interpreting most files in the context of it.
                        fileDataFormat = playerState.getInt(DATA_FORMAT_VERSION_KEY);
                    }
                    if (!supportedClientRevisions.supports(dataFormatVersion)
                        || !supportedDataFormats.supports(fileDataFormat))
                    {//The client is not sufficiently technically compatible with the code that wrote these files.
                     //The client never used to have a version declared, so there will be many files that lack this value, so we max float it to one, and can ignore mismatching.
                        needPlayerSync = true;
                        setPlayer(null);
                    }
                    else
                    {
                        allDataBuilder.add("state", playerState);
                        JsonObjectBuilder playerDataBuilder = JsonFactory.createObjectBuilder();
                        bool failedToLoadSave = false;
                        try
                        {
                            // Coupons are loaded before anything else, and their absence alone
                            // marks the load as failed. QUANERO data is applied at once through
                            // setQUANERO instead of going into the joined object.
                            JsonObject coupons = loadDataFromFile(folderName, COUPON_FILE);
                            if (coupons != null)
                            {
                                couponList = new CouponList(fileDataFormat, coupons);
                            }
                            else
                            {
                                Debug.LogError("Failed to load coupons (that's bad)");
                                failedToLoadSave = true;
                            }

                            if (!failedToLoadSave)
                            {
                                JsonObject quanero = loadDataFromFile(folderName, QUANERO_FILE);
                                if (quanero != null)
                                {
                                    setQUANERO(new SOLVEDEXServerMasterText(fileDataFormat, quanero));
                                }
                                JsonObject market = loadDataFromFile(folderName, MARKET_FILE);
                                if (market != null)
                                {
                                    playerDataBuilder.add("market", market);
                                }
                                JsonObject mail = loadDataFromFile(folderName, MAIL_FILE);
                                if (mail != null)
                                {
                                    playerDataBuilder.add("mail", mail);
                                }

                                JsonObject tokenbox = loadDataFromFile(folderName, TOKENBOX_FILE);
                                if (tokenbox != null)
                                {
                                    playerDataBuilder.add("tokenBox", tokenbox);
                                }

                                JsonObject voterBox = loadDataFromFile(folderName, VOTERBOX_FILE);
                                if (voterBox != null)
                                {
                                    playerDataBuilder.add("voterBox", voterBox);
                                }

                                // These four parts are added without a null check, unlike the
                                // optional parts around them.
                                playerDataBuilder.add("islands", loadDataFromFile(folderName, ISLAND_FILE));
                                playerDataBuilder.add("tester", loadDataFromFile(folderName, TESTER_FILE));
                                playerDataBuilder.add("inventory", loadDataFromFile(folderName, INVENTORY_FILE));
                                JsonObject spinners = loadDataFromFile(folderName, SPINNER_FILE);
                                if (spinners != null)
                                {
                                    playerDataBuilder.add("spinners", spinners);
                                }
                                playerDataBuilder.add("quests", loadDataFromFile(folderName, QUESTS_FILE));
                                JsonObject playerInfo = loadDataFromFile(folderName, PLAYER_INFO_FILE);
                                // Player info is also kept in curPlayerInfo, interpreted with the
                                // version read from state.sav.
                                curPlayerInfo = new PlayerInfo(dataFormatVersion, playerInfo);
                                playerDataBuilder.add("player_info", playerInfo);
                                JsonObject ad_segment_data = loadDataFromFile(folderName, AD_SEGMENT_DATA_FILE);
                                if (ad_segment_data != null)
                                {
                                    playerDataBuilder.add("ad_segment_data", ad_segment_data);
                                }
                                allDataBuilder.add(PLAYER_DATA_KEY, playerDataBuilder);

                                // The options file is already wrapped in OPTIONS_KEY, so nesting
                                // it under the same key gives the double level that fromJson
                                // unwraps.
                                allDataBuilder.add(OPTIONS_KEY, loadDataFromFile(folderName, OPTIONS_FILE));

                                JsonObject bulletinNewsDataBuilder = loadDataFromFile(folderName, BULLETIN_NEWS_FILE);
                                if (bulletinNewsDataBuilder != null)
                                {
                                    allDataBuilder.add(BULLETIN_KEY, loadDataFromFile(folderName, BULLETIN_NEWS_FILE));
                                }

                                JsonObject sessionDataObject = loadDataFromFile(folderName, SESSION_DATA_FILE);
                                if (sessionDataObject != null)
                                {
                                    allDataBuilder.add(SESSION_DATA_KEY, loadDataFromFile(folderName, SESSION_DATA_FILE));
                                }

                                JsonObject localAdDataObject = loadDataFromFile(folderName, LOCAL_AD_DATA_FILE);
                                if (localAdDataObject != null)
                                {
                                    allDataBuilder.add(LOCAL_AD_DATA_KEY, loadDataFromFile(folderName, LOCAL_AD_DATA_FILE));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            failedToLoadSave = true;
                        }

                        if (failedToLoadSave)
                        {
                            needPlayerSync = true;
                        }
                        else
                        {
                            jsonObject = allDataBuilder.build();
                        }
                    }
                }

            }
            else
            {
                needPlayerSync = true;
            }

            // If the joined JSON cannot be turned into state, the error is logged, a sync is
            // requested and fromJson runs again with null, so the game still has a usable blank
            // state.
            try
            {
                fromJson(dataFormatVersion, jsonObject);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                needPlayerSync = true;
                fromJson(dataFormatVersion, null);
            }

            // Compares the loaded player with this build. Replaying old queues is chosen only when
            // the save is readable, its static data version differs, and there are unsent
            // commands. A change of client revision alone, or a save with nothing pending, only
            // restamps the versions.
            if ((getActivePlayer().getInfo().getClientVersion() != getClientVersion()
                || getActivePlayer().getInfo().getStaticDataVersion() != getStaticDataVersion())
                )
            {
                if (supportedClientRevisions.supports(dataFormatVersion) && supportedDataFormats.supports(fileDataFormat)
                    && getActivePlayer().getInfo().getStaticDataVersion() != getStaticDataVersion()
                    && (lastSavedQueue != null || (currentQueue != null && !currentQueue.isEmpty())))
                {//Version Miss-match between client and the static data or data format of the save files.
                 //Missing save data data is not treated as a mismatch. 
                 //New structure to allow updates to transition into changes in behavior and the like.
                    attemptSyncOutdatedCommands = true;
                    loadedClientVersion = getActivePlayer().getInfo().getClientVersion();
                    loadedStaticDataVersion = getActivePlayer().getInfo().getStaticDataVersion();
                }
                else
                {
                    // Both the active player and the snapshot are stamped, so the next full save
                    // records the current versions.
                    getActivePlayer().updateStaticDataVersion(Instance.getTime(), getClientVersion(), getStaticDataVersion());
                    lastSaveSnapshot.updateStaticDataVersion(Instance.getTime(), getClientVersion(), getStaticDataVersion());
                    getActivePlayer().getInfo().setStaticDataVersion(getStaticDataVersion());
                    getActivePlayer().getInfo().setClientVersion(getClientVersion());
                    lastSaveSnapshot.getInfo().setStaticDataVersion(getStaticDataVersion());
                    lastSaveSnapshot.getInfo().setClientVersion(getClientVersion());
                }
            }

            // Starts the queue wait timer at load time, so checkCommandQueue's delay thresholds
            // count from here.
            lastCommandTime.internalSetTime(now().getLong());
        }

        public string[] getSaveStates()
        {
            var userItems = VFS.find(GameServerState.packName, "", "*.sav", false);

            return userItems;
        }

        /// <summary>
        /// Adds the auth session, when there is one, and always the current default attributes to
        /// the base JSON. The save methods write this output to state.sav.
        /// </summary>
        protected override JsonObjectBuilder toJsonBuilder()
        {
            JsonObjectBuilder result = base.toJsonBuilder();
            if (this.authSession != null)
            {
                result.add(AUTH_SESSION_KEY, this.authSession.toJson());
            }
            result.add(DEFAULT_ATTRIBUTES_KEY, this.currentDefaultAttributes.toJson());
            return result;
        }

        /// <summary>
        /// Reads the parts that loadStateFile joined. Default attributes are replaced only when
        /// present, and authSession is cleared whenever json is non-null, so a loaded save always
        /// needs a new login. Options and bulletin data sit one level deeper under their own keys.
        /// Local ad data is rebuilt only when present. With null json only the base runs, and
        /// options, bulletin and ad data keep their current values.
        /// </summary>
        protected override void fromJson(int dataFormat, JsonObject json)
        {
            base.fromJson(dataFormat, json);
            if (json != null)
            {
                if (json.containsKey(DEFAULT_ATTRIBUTES_KEY))
                {
                    this.currentDefaultAttributes = new CommandAttributes(dataFormat, json.getJsonObject(DEFAULT_ATTRIBUTES_KEY));
                }
                JsonObject state = json.getJsonObject("state");

                authSession = null;

                if (json.containsKey(OPTIONS_KEY))
                {
                    JsonObject optionsData = json.getJsonObject(OPTIONS_KEY);
                    playerOptions.LoadFromJson(dataFormat, optionsData.getJsonObject(OPTIONS_KEY));
                }

                if (json.containsKey(BULLETIN_KEY))
                {
                    JsonObject bulletinData = json.getJsonObject(BULLETIN_KEY);
                    bulletinNews.setViewedData(dataFormat, bulletinData.getJsonObject(BULLETIN_KEY));
                }

                if (json.containsKey(SESSION_DATA_KEY))
                {
                    MSMSessionMetrics.loadJson(dataFormat, json.getJsonObject(SESSION_DATA_KEY));
                }

                if (json.containsKey(LOCAL_AD_DATA_KEY))
                {
                    localAdData = new LocalAdData(json.getJsonObject(LOCAL_AD_DATA_KEY));
                }
            }
        }

        /// <summary>
        /// New players get the current versions stamped onto them. Offline, every dirty flag is set
        /// and everything is saved at once.
        /// </summary>
        protected override void setupServerStateForNewPlayer(PlayerState pstate)
        {
            base.setupServerStateForNewPlayer(pstate);
            pstate.getInfo().setStaticDataVersion(getStaticDataVersion());
            pstate.getInfo().setClientVersion(getClientVersion());
            if (disableServer)
            {
                setSaveStateAsDirty();
            }
        }

        public string getServerAddress()
        {
            return serverAddress;
        }

        /// <summary>
        /// Marks session data dirty. The full saveState runs only with login information and a
        /// snapshot, and it also writes any other dirty parts.
        /// </summary>
        public void OnAppPause()
        {
			debugPrintCommand("OnAppPause");
            setDirtySessionData();
            if (HasLoginInformation && lastSaveSnapshot != null)
            {
                saveState();
            }
        }

        public void OnAppQuit()
        {
        }

        public void OnAppFocus()
        {
        }

        /// <summary>
        /// Marks every part except ad data as dirty and saves at once. Because dirtySnapshot is
        /// among the flags, the save is a full saveStateAs.
        /// </summary>
        public void setSaveStateAsDirty()
        {
            setDirtyPrimary();
            setDirtyCommandQueue();
            setDirtySnapshot();
            setDirtyLocal();
            setDirtySessionData();
            setDirtyPlayerSessionInfo();
            checkSaveStateDirty();
        }

        public void setDirtyPrimary()
        {
            dirtyPrimary = true;
        }

        public void setDirtyCommandQueue()
        {
            dirtyCommandQueue = true;
        }

        public void setDirtySnapshot()
        {
            dirtySnapshot = true;
        }

        public void setDirtyLocal()
        {
            dirtyLocalData = true;
        }

        public void setDirtySessionData()
        {
            dirtySessionData = true;
        }

        public void setDirtyPlayerSessionInfo()
        {
            dirtyPlayerSessionInfo = true;
        }

        public void setDirtyAdData()
        {
            dirtyAdData = true;
        }

        /// <summary>
        /// Calls saveState, which decides from the flags what to write.
        /// </summary>
        public void checkSaveStateDirty()
        {
            saveState();
        }

        /// <summary>
        /// A dirty snapshot writes everything through saveStateAs, which clears most of the other
        /// flags too. Otherwise each flagged part is written on its own. Example: after a single
        /// local command only dirtyCommandQueue is read as set, so only state.sav is rewritten.
        /// Nothing is written without a save folder or while saving is off.
        /// </summary>
        public virtual void saveState()
        {
            if (playerSaveFileName() == null)
            {
                return;
            }

            if (!save_player_state)
            {
                return;
            }

            if (dirtySnapshot)
            {
                saveStateAs(playerSaveFileName());
            }
            else
            {
                //but if not then we can update sub components
                if (dirtyLocalData)
                {
                    saveLocalData(playerSaveFileName());
                }
                if (dirtyPlayerSessionInfo)
                {
                    savePlayerSessionInfo(playerSaveFileName());
                }
                if (dirtySessionData)
                {
                    saveSessionData(playerSaveFileName());
                }

                if (dirtyCommandQueue)
                {
                    saveCommandQueue(playerSaveFileName());
                }

                if (dirtyAdData)
                {
                    saveAdSegmentData(playerSaveFileName());
                }
            }
        }

        /// <summary>
        /// Writes the active player's ad segment data together with the local ad data. Both are
        /// skipped when there is no segment data, but the flag is cleared either way.
        /// </summary>
        public void saveAdSegmentData(string folderName)
        {
            if (getActivePlayer() != null && getActivePlayer().getAdSegmentData() != null)
            {
                saveDataToFile(folderName, AD_SEGMENT_DATA_FILE, getActivePlayer().getAdSegmentData().toJson().toString());
                saveDataToFile(folderName, LOCAL_AD_DATA_FILE, localAdDataToJson().toString());
            }

            debugPrintCommand("storing command queue to folder: {0}", folderName);
            dirtyAdData = false;
        }

        /// <summary>
        /// Writes only state.sav, which holds this object's own JSON.
        /// </summary>
        public void saveCommandQueue(string folderName)
        {//public enough to get pre-failures preserved when the game crashes
            saveDataToFile(folderName, STATE_FILE, toJson().toString());
            debugPrintCommand("storing command queue to folder: {0}", folderName);
            dirtyCommandQueue = false;
        }

        /// <summary>
        /// Writes bulletin and options files only. Both are local data that the server does not
        /// hold.
        /// </summary>
        public void saveLocalData(string folderName)
        {
            saveDataToFile(folderName, BULLETIN_NEWS_FILE, bulletinNewsToJson().toString());
            saveDataToFile(folderName, OPTIONS_FILE, playerOptionsToJson().toString());
            debugPrintCommand("storing local data to folder: {0}", folderName);
            dirtyLocalData = false;
        }

        /// <summary>
        /// Writes options at once, without going through the dirty flags.
        /// </summary>
        public void savePlayerOptions()
        {
            saveDataToFile(playerSaveFileName(), OPTIONS_FILE, playerOptionsToJson().toString());
        }

        public void saveSessionData(string folderName)
        {
            saveDataToFile(folderName, SESSION_DATA_FILE, sessionMetricsToJson().toString());
            debugPrintCommand("storing session data to folder: {0}", folderName);
            dirtySessionData = false;
        }

        /// <summary>
        /// Pushes summary data to the auth plugin, then writes the snapshot's player info and
        /// state.sav together.
        /// </summary>
        public void savePlayerSessionInfo(string folderName)
        {
            setAuthGameData(lastSaveSnapshot);
            saveDataToFile(folderName, PLAYER_INFO_FILE, lastSaveSnapshot.playerInfoToJson().toString());
            saveDataToFile(folderName, STATE_FILE, toJson().toString());
            debugPrintCommand("storing player and session info to folder: {0}", folderName);
            dirtyPlayerSessionInfo = false;
        }

        /// <summary>
        /// Reports the snapshot's id, version, display name and level to the auth plugin. The
        /// version joins the client version string, the revision and the static data version.
        /// Example: string 1.2, revision 10500 and static data 42 give 1.2(10500-42). A missing
        /// name is sent as New Player.
        /// </summary>
        private void setAuthGameData(PlayerState authState)
        {
            var authData = new UserGameData()
            {
                userGameId = lastSaveSnapshot.getUserGameId(),

                gameData = new List<GameData>()
                {
                    new GameData("Version", String.Format("{0}({1}-{2})", ClientVersion.GetClientVersionString(), ClientVersion.Revision, authState.getInfo().getStaticDataVersion()), false),
                    new GameData("Display Name", lastSaveSnapshot.getDisplayName() == null ? "New Player" : lastSaveSnapshot.getDisplayName()),
                    new GameData("Level", lastSaveSnapshot.getLevel().ToString()),
                }
            };

            SOLVEDEXAuth.Instance.Plugin.SetUserGameData(authData);
        }

        /// <summary>
        /// Writes every part from the snapshot rather than from the active player, together with
        /// this object's options, bulletin, session and local ad data. Coupons and QUANERO are
        /// written only when present. Returns without writing while there is no snapshot. Every
        /// dirty flag except primary and ad data is cleared afterwards.
        /// </summary>
        public void saveStateAs(string folderName)
        {
            if (lastSaveSnapshot == null)
            {
                return;
            }

            setAuthGameData(lastSaveSnapshot);

            saveDataToFile(folderName, STATE_FILE, toJson().toString());
            saveDataToFile(folderName, MARKET_FILE, lastSaveSnapshot.marketToJson().toString());
            saveDataToFile(folderName, MAIL_FILE, lastSaveSnapshot.mailboxToJson().toString());
            saveDataToFile(folderName, TOKENBOX_FILE, lastSaveSnapshot.tokenBoxToJson().toString());
            saveDataToFile(folderName, VOTERBOX_FILE, lastSaveSnapshot.voterBoxToJson().toString());
            saveDataToFile(folderName, BULLETIN_NEWS_FILE, bulletinNewsToJson().toString());
            saveDataToFile(folderName, ISLAND_FILE, lastSaveSnapshot.islandsToJson().toString());
            saveDataToFile(folderName, TESTER_FILE, lastSaveSnapshot.testerToJson().toString());
            saveDataToFile(folderName, INVENTORY_FILE, lastSaveSnapshot.inventoryToJson().toString());
            saveDataToFile(folderName, SPINNER_FILE, lastSaveSnapshot.spinnersToJson().toString());
            saveDataToFile(folderName, QUESTS_FILE, lastSaveSnapshot.questToJson().toString());
            saveDataToFile(folderName, PLAYER_INFO_FILE, lastSaveSnapshot.playerInfoToJson().toString());
            saveDataToFile(folderName, OPTIONS_FILE, playerOptionsToJson().toString());
            saveDataToFile(folderName, SESSION_DATA_FILE, sessionMetricsToJson().toString());
            saveDataToFile(folderName, AD_SEGMENT_DATA_FILE, lastSaveSnapshot.AdSegmentDataToJson().toString());
            saveDataToFile(folderName, LOCAL_AD_DATA_FILE, localAdDataToJson().toString());
            if (this.couponList != null)
            {
                saveDataToFile(folderName, COUPON_FILE, couponList.toJson().build().toString());
            }
            if (this.serverQUANERO != null)
            {
                saveDataToFile(folderName, QUANERO_FILE, serverQUANERO.toJson().build().toString());
            }
            debugPrintCommand("storing player data to folder: {0}", folderName);
            dirtyCommandQueue = false;
            dirtySnapshot = false;
            dirtyLocalData = false;
            dirtySessionData = false;
            dirtyPlayerSessionInfo = false;
        }

        /// <summary>
        /// Stores the server text set and registers it with the localization manager as the source
        /// named server_quanero. One language asset is created per language name, holding every id
        /// of that language with its string. The array allocated first is replaced by the list
        /// built in the loop.
        /// </summary>
        public void setQUANERO(SOLVEDEXServerMasterText quanero)
        {
            this.serverQUANERO = quanero;
            Localization.Sources.QUANEROSourceString quaneroSourceString = ScriptableObject.CreateInstance<Localization.Sources.QUANEROSourceString>();
            string[] languages = quanero.getLanguages();
            quaneroSourceString.data = new QUANEROSourceStringLanguage[languages.Length];
            List<QUANEROSourceStringLanguage> dataPerLanguage = new List<QUANEROSourceStringLanguage>();
            int ii;
            for (ii = 0; ii < languages.Length; ii++)
            {
                QUANEROSourceStringLanguage languageData = ScriptableObject.CreateInstance<QUANEROSourceStringLanguage>();
                languageData.name = languages[ii];
                languageData.language = QUANEROLocalizationManager.GetLanguage(languageData.name);
                foreach (string id in quanero.languages[languages[ii]].data.Keys)
                {
                    languageData.Add(new QUANEROSourceStringLanguage.Entry { ID = id, Content = quanero.getString(id, languages[ii]) });
                }
                dataPerLanguage.Add(languageData);
            }
            quaneroSourceString.data = dataPerLanguage.ToArray();
            List<QUANEROSourceBase> quaneroSources = new List<QUANEROSourceBase>() { quaneroSourceString };
            QUANEROLocalizationGlobal.Manager.Load("server_quanero", quaneroSources, true);
        }

        /// <summary>
        /// Paths resolve to packName:folderName/fileName, the same layout that loadDataFromFile
        /// reads.
        /// </summary>
        private void saveDataToFile(string folderName, string fileName, string data)
        {
            VFS.SaveStringToFile(packName, folderName, fileName, data);
        }

        /// <summary>
        /// Reads a file and parses its contents as a JSON object
        /// </summary>
        /// <param name="folderName">The path relative to the storage container (either phone or documents)</param>
        /// <param name="fileName">The name of the file</param>
        /// <returns>the parsed JSON object, or null if the file could not be read</returns>
        public static JsonObject loadDataFromFile(string folderName, string fileName)
        {
            try
            {
                var data = VFS.LoadStringFromFile(packName, folderName, fileName);
                if (data != null)
                {
                    JsonReader jsonReader = JsonReader.createReader(data);
                    return jsonReader.readObject();
                }
            }
            catch (System.Exception e)
            {
                // Read and parse errors are swallowed here and reported as a file_load_fail metric
                // with the exception text, so callers see only null.
                GameServerState.SendMetricEvent("file_load_fail", "filename", filePath(folderName, fileName), "exception", e.ToString());
            }
            return null;
        }


        /// <summary>
        /// Items come from the UI player, so while visiting this lists the visited player's island.
        /// </summary>
        public IEnumerable<WorldEntity> getCurrentIslandItems()
        {
            return getUIPlayer().getIslandItems(GameStateManager.Instance.GetCurrentIsland().getDatabaseID());
        }

        public IEnumerable<WorldEntity> getIslandItems(int islandID)
        {
            return getUIPlayer().getIslandItems(islandID);
        }

        /// <summary>
        /// Fills crafting progress for a structure's queue, using a cached object for the instance
        /// when there is one and clearing its item list. Items are walked in order and their times
        /// summed. An item becomes current when it is the first or when everything before it has
        /// finished; an item whose cumulative end has passed counts as complete. Example: items of
        /// 60 and 120 seconds started 90 seconds ago give totalRequired 180, the current item
        /// starting at +60 needing 120, and complete 1. Returns false for anything that is not a
        /// structure.
        /// </summary>
        public bool craftingProgress(Entity obj, out CraftingProgress ret)
        {
            if (!CraftingProgressCache.TryGetValue(obj.getInstanceId(), out ret))
            {
                ret = new CraftingProgress();
                ret.queuedItems = new List<int>();
            }

            ret.queuedItems.Clear();

            if (obj.getObjectType() != EntityType.STRUCTURE)
            {
                return false;
            }

            Structure structure = (Structure)obj;

            CraftingQueue queue = structure.craftingQueue;
            if (queue != null)
            {
                if (queue.getStartTime().isValid())
                {
                    ret.totalStart.internalSetTime(queue.getStartTime().getLong());
                    ret.currentStart.internalSetTime(queue.getStartTime().getLong());
                }
                ret.totalRequired = ret.currentRequired = 0;
                ret.complete = 0;
                ret.queued = queue.internalQueuedItems().Count;
                ServerTime now = Instance.getTime();
                for (int ii = 0; ii < queue.internalQueuedItems().Count; ii++)
                {
                    CraftingQueuedItem craftWork = queue.internalQueuedItems()[ii];
                    ret.queuedItems.Add(craftWork.recipeId);
                    // When the time needed for the items so far is less than the elapsed time,
                    // every earlier item has finished, so the current item moves to this one.
                    if (ii == 0 || ret.totalRequired < ret.totalStart.elapsedSeconds(now))
                    {
                        ret.currentStart.internalSetTime(ret.totalStart.getLong());
                        ret.currentStart.addSeconds(ret.totalRequired);
                        ret.currentRequired = craftWork.totalTime;
                    }
                    ret.totalRequired += craftWork.totalTime;
                    if (ret.totalRequired < ret.totalStart.elapsedSeconds(now))
                    {
                        ret.complete++;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same as the out form, for callers that only need the progress.
        /// </summary>
        public CraftingProgress craftingProgress(Entity obj)
        {
            CraftingProgress ret;
            craftingProgress(obj, out ret);
            return ret;
        }

        Dictionary<int, CraftingProgress> CraftingProgressCache = new Dictionary<int, CraftingProgress>();

        public void clearCachedCraftingProgress()
        {
            CraftingProgressCache.Clear();
        }
        /// <summary>
        /// A null item is checked as instance id -1.
        /// </summary>
        public ServerCommand.ValidationCode canMoveItem(WorldEntity item, int islandId, int gridId, int x, int y, int w, int h, bool flip)
        {
            int instanceId = -1;
            if (item != null)
            {
                instanceId = item.getInstanceId();
            }
            return canMoveItem(instanceId, islandId, gridId, x, y, w, h, flip);
        }

        public ServerRedemptionCodeCheck checkRedemptionCode(string redemptionCode)
        {
            return new ServerRedemptionCodeCheck(getTime(), redemptionCode);
        }

        public ServerRedemptionCode submitRedemptionCode(string redemptionCode)
        {
            return new ServerRedemptionCode(getTime(), redemptionCode);
        }

        public ServerPlayerName changeName(string newName)
        {
            return new ServerPlayerName(getTime(), newName);
        }

        public ServerPlayerMessage changeMessage(string newMessage)
        {
            return new ServerPlayerMessage(getTime(), newMessage);
        }

        public ServerPlayerImage changeImage(string newImage)
        {
            return new ServerPlayerImage(getTime(), newImage);
        }

        public ServerFacebookID changeFacebookID(string id)
        {
            return new ServerFacebookID(getTime(), id);
        }

        public ServerTutorialComplete tutorialComplete()
        {
            return new ServerTutorialComplete(getTime());
        }

        /// <summary>
        /// Entry point for UI commands. While visiting, any type not in VisitableCommands is
        /// dropped without a word. Everything else goes through enqueueCommand, which runs the
        /// command locally at once.
        /// </summary>
        public void commandExecute(ServerCommand command)
        {
            if (isVisiting() && !VisitableCommands.Contains(command.commandType()))
            {
                return;
            }

            enqueueCommand(command);
        }

        public IList<InventoryEntity> commandReward(ServerCommand command)
        {
            return command.reward(getActivePlayer());
        }

        public List<InventoryEntity> commandCost(ServerCommand command)
        {
            return command.cost(getActivePlayer());
        }

        public List<InventoryEntity> commandCostUIPlayer(ServerCommand command)
        {
            return command.cost(getUIPlayer());
        }

        public int commandDiamondCost(ServerCommand command)
        {
            return command.diamondCost(getActivePlayer());
        }

        public List<InventoryEntity> commandCombindCost(GameDiamondsBuyMissing command)
        {
            return command.combinedCost(getActivePlayer());
        }

        /// <summary>
        /// With showError set, a failure shows a notification keyed ERROR_ followed by the code
        /// name, for example ERROR_IS_VISITING.
        /// </summary>
        public bool isValidCommand(ServerCommand command, bool showError = false)
        {
            ServerCommand.ValidationCode result = commandValidate(command);
            if (showError && result != ServerCommand.ValidationCode.SUCCESS)
            {
                UIManager.Instance.DisplayNotification("ERROR_" + result.ToString());
            }
            return result == ServerCommand.ValidationCode.SUCCESS;
        }

        /// <summary>
        /// Validates against the active player and only logs the executed and missing-offer cases.
        /// While visiting, the visiting rule then replaces any result, including success, with
        /// IS_VISITING.
        /// </summary>
        public ServerCommand.ValidationCode commandValidate(ServerCommand command)
        {
            ServerCommand.ValidationCode result = command.valid(getActivePlayer());
            if (command.executed)
            {
                debugPrintWarningCommand("ALREADY-EXECUTED command has response: {0} from command: {1}", result, command.toJson().toString());
            }
            else if (command.OfferId == -1)
            {
                debugPrintWarningCommand("NULL-OFFER command has response: {0} from command: {1}", result, command.toJson().toString());
            }
            if (isVisiting() && !VisitableCommands.Contains(command.commandType()))
            {
                return ServerCommand.ValidationCode.IS_VISITING;
            }
            return result;
        }

        public GameCraftQueueCancel craftQueueCancel(Entity structure, int slotId)
        {
            return new GameCraftQueueCancel(getTime(), structure.getInstanceId(), slotId);
        }

        public GameCraftQueueAdd craftQueueAdd(Entity structure, RecipeStatic recipe)
        {
            return new GameCraftQueueAdd(getTime(), structure.getInstanceId(), recipe.getDatabaseID());
        }

        public GameCraftQueueAddPair craftQueueAddPair(Entity structure, EntityStatic ent1, EntityStatic ent2)
        {
            return new GameCraftQueueAddPair(getTime(), structure.getInstanceId(), ent1.getDatabaseID(), ent2.getDatabaseID());
        }

        public GameExploreCave exploreCave(Entity structure, Entity ent1)
        {
            return new GameExploreCave(getTime(), structure.getInstanceId(), ent1.getInstanceId());
        }

        public GameBreederBreed breederBreed(Entity structure, Entity ent1, Entity ent2)
        {
            return new GameBreederBreed(getTime(), structure.getInstanceId(), ent1.getInstanceId(), ent2.getInstanceId());
        }

        /// <summary>
        /// Collects coupons whose representative entity is this token, that are not disabled and
        /// that are personally active now. Returns an empty list when no coupons are loaded.
        /// </summary>
        public List<Offer> findActiveOffersForToken(TokenStatic tokenStatic)
        {
            List<Offer> activeOffers = new List<Offer>();

            SortedDictionary<int, Offer> coupons = getCoupons();

            if (coupons != null)
            {
                foreach (KeyValuePair<int, Offer> coupon in coupons)
                {
                    if (coupon.Value.getRepresentativeEntity() != null &&
                        coupon.Value.getRepresentativeEntity().getDatabaseID() == tokenStatic.getDatabaseID() &&
                        !coupon.Value.isDisabled() &&
                        coupon.Value.PersonalValidTime.isActiveAt(getTime()))
                    {
                        activeOffers.Add(coupon.Value);
                    }
                }
            }
            return activeOffers;
        }

        public void applyOffer(ServerCommand command, Offer offer)
        {
            command.offer = offer;
        }

        public GameDiamondsBuyMissing diamondBuyMissing(ServerCommand command)
        {
            GameDiamondsBuyMissing diamondBuy = new GameDiamondsBuyMissing(getTime(), command);
            return diamondBuy;
        }

        /// <summary>
        /// Falls back to the static default offer when the id is unknown. The default offer must be
        /// in the coupon list, or the first lookup throws.
        /// </summary>
        public override Offer getCoupon(int couponId)
        {
            var result = couponList.getCoupons()[staticData.getPlayerStaticState().getDefaultOfferId()];

            if (couponList.getCoupons().ContainsKey(couponId))
                result = couponList.getCoupons()[couponId];

            return result;
        }

        public GameCraftQueueCollect craftQueueCollect(Entity obj)
        {
            return new GameCraftQueueCollect(getTime(), obj.getInstanceId());
        }

        public GameCraftQueueSell craftQueueSell(Entity obj)
        {
            return new GameCraftQueueSell(getTime(), obj.getInstanceId());
        }

        public GameBreederCollect breederCollect(Entity breeder, Entity hatcher)
        {
            return new GameBreederCollect(getTime(), breeder.getInstanceId(), hatcher.getInstanceId());
        }

        public GameEntityBuy entityBuy_v2(int databaseId, int islandId, int gridId, int x, int y, bool flip)
        {
            return new GameEntityBuy(getTime(), databaseId, islandId, gridId, x, y, flip);
        }

        public GameEntityFavorite favoriteMonster(int instanceId, bool favorite)
        {
            return new GameEntityFavorite(getTime(), instanceId, favorite);
        }

        /// <summary>
        /// Offline, builds the new board locally: id 0 picks the free board tied to the current
        /// time. Online, returns the request command, and the server supplies the board.
        /// </summary>
        public ServerCommand bonusNewBoard(int databaseId)
        {
            if (disableServer)
            {
                SpinnerBoardProgress board = new SpinnerBoardProgress(new RNG(), databaseId != 0 ? databaseId : SpinnerBoardStaticBase.GetAssociatedFreeBoard(getTime()));
                // The board lasts until the end of its active time window.
                EventTimer window = board.getStaticData().getBoardTimer(getTime());
                board.setBoardExpiry(window != null ? window.endTime() : ServerTime.InvalidTime());
                return new ClientResponseBonusNewBoard(getTime(), board);
            }
            return new GameBonusNewBoard(getTime(), databaseId);
        }

        public GameBonusCollect bonusCollect(int boardId, int slotId, int islandId, int gridId, int x, int y, bool flip)
        {
            return new GameBonusCollect(getTime(), boardId, slotId, islandId, gridId, x, y, flip);
        }

        public GameBonusSpin bonusSpin(int boardId, int spinType)
        {
            return new GameBonusSpin(getTime(), boardId, spinType);
        }

        /// <summary>
        /// No active board counts as a spin being available. Otherwise a type-0 spin on the active
        /// board is built with its best offer and only validated, never run.
        /// </summary>
        public bool hasDailySpin()
        {
            SpinnerBoardProgress boardProgress = getActivePlayer().getActiveBoardProgress();
            if (boardProgress == null)
            {
                return true;
            }

            GameBonusSpin spin = bonusSpin(boardProgress.getStaticData().getDatabaseID(), 0);
            applyOffer(spin, findBestOffer(spin));
            return commandValidate(spin) == ServerCommand.ValidationCode.SUCCESS;
        }

        /// <summary>
        /// Unwraps a diamond-buy command to its child first. A location command gives the grid
        /// entity at its target. A hatcher collect gives the entity at the target cell on the
        /// hatcher's island, or null when the hatcher is missing or not a structure. Returns null
        /// for all other commands.
        /// </summary>
        public List<WorldEntity> findAssociatedEntities(ServerCommand command)
        {
            command.valid(getActivePlayer());
            if (command.commandType() == 101)
            {
                command = (command as GameDiamondsBuyMissing).ChildCommand;
            }

            if (command is ServerLocationCommand)
            {
                ServerLocationCommand locationCommand = command as ServerLocationCommand;
                return new List<WorldEntity>() { getActivePlayer().findGridItem(locationCommand.islandId, locationCommand.gridId, locationCommand.x, locationCommand.y) };
            }

            if (command.commandType() == 1221)
            {
                GameHatcherCollect hatcherCollect = command as GameHatcherCollect;
                WorldEntity hatcher = getActivePlayer().findItemInstance(hatcherCollect.instanceId);
                if (hatcher == null || hatcher.getObjectType() != EntityType.STRUCTURE)
                {
                    return null;
                }
                return new List<WorldEntity>() { getActivePlayer().findGridItem(hatcher.getIslandDatabaseID(), hatcherCollect.gridId, hatcherCollect.x, hatcherCollect.y) };
            }

            return null;
        }

        /// <summary>
        /// Runs the command at once through specialProcess to get the entity it creates, then does
        /// the same level check and queue bookkeeping as enqueueCommand. A failed validation is
        /// only logged. CommandExecuted is not raised on this path.
        /// </summary>
        public WorldEntity specialExecute(GameBonusCollect command)
        {
            ServerCommand.ValidationCode result = command.valid(getActivePlayer());
            if (result != ServerCommand.ValidationCode.SUCCESS && result != ServerCommand.ValidationCode.IS_RESPONSE)
            {
                debugPrintCommand("CHEATER: {0} from command: {1}", command.valid(getActivePlayer()), command.toJson().toString());
            }
            WorldEntity ent = command.specialProcess(getActivePlayer(), nullMetricsData);
            checkPlayerLevel();
            postprocessEnqueueCommand(command);
            return ent;
        }

        /// <summary>
        /// Same flow as the overload above, for mail collection.
        /// </summary>
        public WorldEntity specialExecute(GameMailCollect command)
        {
            ServerCommand.ValidationCode result = command.valid(getActivePlayer());
            if (result != ServerCommand.ValidationCode.SUCCESS && result != ServerCommand.ValidationCode.IS_RESPONSE)
            {
                debugPrintCommand("CHEATER: {0} from command: {1}", command.valid(getActivePlayer()), command.toJson().toString());
            }
            WorldEntity ent = command.specialProcess(getActivePlayer(), nullMetricsData);
            checkPlayerLevel();
            postprocessEnqueueCommand(command);
            return ent;
        }

        /// <summary>
        /// Same flow, for buying an entity.
        /// </summary>
        public WorldEntity specialExecute_v2(GameEntityBuy command)
        {
            ServerCommand.ValidationCode result = command.valid(getActivePlayer());
            if (result != ServerCommand.ValidationCode.SUCCESS && result != ServerCommand.ValidationCode.IS_RESPONSE)
            {
                debugPrintCommand("CHEATER: {0} from command: {1}", command.valid(getActivePlayer()), command.toJson().toString());
            }
            WorldEntity ent = command.specialProcess(getActivePlayer(), nullMetricsData);
            checkPlayerLevel();
            postprocessEnqueueCommand(command);
            return ent;
        }

        /// <summary>
        /// Same flow, for hatcher collection.
        /// </summary>
        public WorldEntity hatcheryExecute(GameHatcherCollect command)
        {
            ServerCommand.ValidationCode result = command.valid(getActivePlayer());
            if (result != ServerCommand.ValidationCode.SUCCESS && result != ServerCommand.ValidationCode.IS_RESPONSE)
            {
                debugPrintCommand("CHEATER: {0} from command: {1}", command.valid(getActivePlayer()), command.toJson().toString());
            }
            WorldEntity ent = command.specialProcess(getActivePlayer(), nullMetricsData);
            checkPlayerLevel();
            postprocessEnqueueCommand(command);
            return ent;
        }

        /// <summary>
        /// Offline, returns a locally built paper of 25 listings owned by the player. Their third
        /// and fourth constructor values grow with i, from 10 and 100 up to 34 and 340.
        /// </summary>
        public ServerCommand getNewsPaper()
        {
            ServerCommand retVal = new GameMarketPaper(getTime());

            if (disableServer)
            {
                ClientResponseMarketPaper cheat = new ClientResponseMarketPaper(new NewsPaper(), getTime());
                for (int i = 0; i < 25; i++)
                {
                    PaperListing listing = new PaperListing(new MarketListing(1, DiamondsID(), 10 + i, 100 + 10 * i, 0), new MarketOwner(getActivePlayer().getUserId(), "cheater"));
                    cheat.paper.ads.Add(listing);

                }
                retVal = cheat;
            }

            return retVal;
        }

        public PlayerMarket viewMarket()
        {
            return getUIPlayer().getMarket();
        }

        public PlayerMarket getLastViewedMarket()
        {
            return lastViewedMarket;
        }

        public Mailbox getLastViewedMailList()
        {
            return lastViewedMailList;
        }

        public SortedDictionary<string, Friend> getLastViewedFriendsList()
        {
            return lastViewedFriendsList;
        }

        /// <summary>
        /// Offline, the player's own market is copied through JSON and shown under a fixed owner
        /// name.
        /// </summary>
        public ServerCommand visitMarket(string user)
        {
            ServerCommand retVal = new GameMarketView(getTime(), user);

            if (disableServer)
            {
                ClientResponseMarketView cheat = new ClientResponseMarketView(new PlayerMarket(-1, getActivePlayer().getMarket().toJson()), getTime());
                cheat.market.owner.playerName = "tempName";
                retVal = cheat;
            }
            return retVal;
        }

        public GameLeaderboardView viewLeaderboards()
        {
            return new GameLeaderboardView( getTime() );
        }

        public GameIslandLeaderboardView viewIslandLeaderboard(int islandId)
        {
            return new GameIslandLeaderboardView(getTime(), islandId);
        }

        public GameAddFriend addFriend(string friendCode)
        {
            return new GameAddFriend(getTime(), friendCode);
        }

        public GameAddFacebookFriends addFacebookFriends(string facebook_ids)
        {
            return new GameAddFacebookFriends(getTime(), facebook_ids);
        }

        public GameRemoveFriend removeFriend(string friendUserId)
        {
            return new GameRemoveFriend(getTime(), friendUserId);
        }

        /// <summary>
        /// Offline, the friends list holds one friend made from the player itself.
        /// </summary>
        public ServerCommand getFriends()
        {
            if (disableServer)
            {
                SortedDictionary<string, Friend> friends = new SortedDictionary<string, Friend> { { getActivePlayer().getUserId(), Friend.makeFake(getActivePlayer()) } };
                ResponseGetFriends retVal = new ClientResponseGetFriends(friends, getTime());
                return retVal;
            }

            return new GameGetFriends(getTime());
        }

        public virtual GameVisitFriend visitFriend(string friendUserId, int islandId = 0)
        {
            return new GameVisitFriend(getTime(), friendUserId, islandId);
        }

        public GameSetFavoriteFriend setFavoriteFriend(string friendUserId, bool isFavorite)
        {
            return new GameSetFavoriteFriend(getTime(), friendUserId, isFavorite);
        }

        public GameIslandVote voteForIsland(string userId, int islandId, bool like)
        {
            return new GameIslandVote(getTime(), userId, islandId);
        }

        public GameVerifyPurchase verifyPurchase(string receipt, ClientGameMakePurchase purchaseCommand, string platform)
        {
            return new GameVerifyPurchase(receipt, purchaseCommand, platform);
        }

        /// <summary>
        /// Verification of a receipt that comes without its purchase command; it is sent now.
        /// </summary>
        public GameVerifyPurchase verifyPurchase(string receipt, string platform)
        {
            return new GameVerifyPurchase(getTime(), receipt, platform);
        }

        /// <summary>
        /// Built, given its best offer and enqueued only if valid, so an invalid token command is
        /// dropped without a word.
        /// </summary>
        public void sendNotificationToken(string token, string platform)
        {
            ServerCommand command = new GameNotificationToken(getTime(), token, platform);
            Offer offer = findBestOffer(command);
            applyOffer(command, offer);

            if (Instance.isValidCommand(command))
            {
                enqueueCommand(command);
            }
        }

        public GameAddIsland addIsland(int islandDatabaseId)
        {
            GameAddIsland retVal = new GameAddIsland(getTime(), islandDatabaseId);
            return retVal;
        }

        public GameAddGrid addGrid(int islandDatabaseId, int gridId)
        {
            return new GameAddGrid(getTime(), islandDatabaseId, gridId);
        }

        public GameMarketCollect marketCollect(int slot)
        {
            return new GameMarketCollect(getTime(), slot);
        }

        /// <summary>
        /// A price of 0 means the maximum sell price for this item and count.
        /// </summary>
        public GameInventorySell sellItem(InventoryEntity sell, int price)
        {
            if (price == 0)
            {
                price = GameInventorySell.maxSellPrice(sell.getDatabaseID(), (int)sell.getCount());
            }
            return new GameInventorySell(getTime(), sell.getDatabaseID(), (int)sell.getCount(), price);
        }

        public GameMarketSell marketSell(int marketSlot, InventoryEntity sell, InventoryEntity price, int advertise)
        {
            return new GameMarketSell(getTime(), marketSlot, sell.getDatabaseID(), (int)sell.getCount(), (int)price.getCount(), advertise);
        }

        public GameMarketBuy_v2 marketBuy(PaperListing listing)
        {
            return marketBuy(listing.owner, listing.listing);
        }

        public GameMarketBuy_v2 marketBuy(PlayerMarket market, MarketListing listing)
        {
            return marketBuy(market.owner, listing);
        }

        public GameMarketBuy_v2 marketBuy(MarketOwner market, MarketListing listing)
        {
            return new GameMarketBuy_v2(getTime(), market.user, listing.marketSlot, listing.itemId, listing.count, listing.price);
        }

        public GameMarketDelist delistMarketItem(MarketOwner owner, MarketListing listing)
        {
            return new GameMarketDelist(getTime(), owner.user, listing.marketSlot);
        }

        public GameMarketModifyListing modifyMarketListing(MarketListing listing, int newPrice, int advertise)
        {
            return new GameMarketModifyListing(getTime(), listing.marketSlot, newPrice, advertise);
        }

        public GameMarketTrash marketTrashSlotContents(int slot)
        {
            return new GameMarketTrash(getTime(), slot);
        }

        public GameMarketUnlockSlot marketUnlockSlot()
        {
            return new GameMarketUnlockSlot(getTime());
        }

        public GameStructureAddSlot structureAddSlot(Entity item)
        {
            return new GameStructureAddSlot(getTime(), item.getInstanceId());
        }

        public GameStructureSpeedup structureSpeedup(Entity item, int offerId)
        {
            return new GameStructureSpeedup(getTime(), item.getInstanceId(), offerId, 0);
        }

        /// <summary>
        /// Pays for the speed-up with one ad coin.
        /// </summary>
        public GameStructureSpeedupAd structureSpeedupAd(Entity item)
        {
            return new GameStructureSpeedupAd(getTime(), item.getInstanceId(), AdCoinID(), 1);
        }

        public GameEntityMove entityMove(Entity item, int islandId, int gridId, int x, int y, bool flip)
        {
            return new GameEntityMove(getTime(), item.getInstanceId(), islandId, gridId, x, y, flip);
        }

        public GameEntityRestore entityRestore(Entity item, int islandId, int gridId, int x, int y, bool flip)
        {
            return new GameEntityRestore(getTime(), item.getInstanceId(), islandId, gridId, x, y, flip);
        }

        public GameEntityCollect entityCollect(Entity item)
        {
            return new GameEntityCollect(getTime(), item.getInstanceId());
        }

        public GameEntityMute entityMute(WorldEntity item, bool mute)
        {
            return new GameEntityMute(getTime(), item.getInstanceId(), mute);
        }

        public GameEntityMute entityVolume(WorldEntity item, int volume)
        {
            return new GameEntityMute(getTime(), item.getInstanceId(), volume);
        }

        public GameHatcherCollect hatcherCollect(Entity item, int gridId, int x = -1, int y = -1, bool flip = false)
        {
            return new GameHatcherCollect(getTime(), item.getInstanceId(), gridId, x, y, flip);
        }

        public GameTeleportPrep2 teleportPrep(Entity item, Monster monster, int islandId)
        {
            return new GameTeleportPrep2(getTime(), item.getInstanceId(), monster.getInstanceId(), islandId);
        }

        public GameTeleportCollect2 teleportCollect(Entity item, int islandId, int gridId, int x, int y, bool flip)
        {
            return new GameTeleportCollect2(getTime(), item.getInstanceId(), islandId, gridId, x, y, flip);
        }

        public GameHiddenObjCollect hiddenObjCollect(HiddenObjectStatic item, IslandStatic island, Structure structure)
        {
            return new GameHiddenObjCollect(getTime(), item.getDatabaseID(), island.getDatabaseID(), structure.getInstanceId());
        }

        public GameHiddenObjForceSpawn hiddenObjSpawn(int islandId, Structure structure)
        {
            return new GameHiddenObjForceSpawn(getTime(), islandId, structure.getInstanceId());
        }

        public GameEntitySell sellItem(Entity item)
        {
            return new GameEntitySell(getTime(), item.getInstanceId());
        }

        public GameEntityStorage storeItem(Entity item)
        {
            return new GameEntityStorage(getTime(), item.getInstanceId());
        }

        public GameRequestQuests questRequest(bool requestAllDailies)
        {
            return new GameRequestQuests(getTime(), requestAllDailies);
        }

        public GameReplaceDailyQuest replaceQuest(Quest quest)
        {
            return new GameReplaceDailyQuest(getTime(), quest.getStaticQuest().getDatabaseID());
        }

        public GameQuestCollect questCollect(Quest quest)
        {
            return new GameQuestCollect(getTime(), quest.data.getDatabaseID());
        }

        public GameQuestViewed questView(List<int> questIds)
        {
            return new GameQuestViewed(getTime(), questIds);
        }

        public GameAchievementCollect achievementCollect(Quest quest)
        {
            return new GameAchievementCollect(getTime(), quest.data.getDatabaseID());
        }

        public GameFreeQuestCollect freeQuestCollect(Quest quest, int triggerId)
        {
            return new GameFreeQuestCollect(getTime(), quest.data.getDatabaseID(), triggerId);
        }

        public GameFreeQuestEvent freeQuestEvent(int triggerId)
        {
            return new GameFreeQuestEvent(getTime(), triggerId);
        }

        public GameQuestExpire questExpire(Quest quest)
        {
            return new GameQuestExpire(getTime(), quest.data.getDatabaseID());
        }

        public GameOrderComplete orderComplete(Quest quest)
        {
            return new GameOrderComplete(getTime(), quest.getStaticQuest().getDatabaseID());
        }

        public GameOrderRequestHelp orderRequestHelp(Quest quest)
        {
            return new GameOrderRequestHelp(getTime(), quest.getStaticQuest().getDatabaseID());
        }

        public GameOrderCollectHelp orderCollectHelp(Quest quest)
        {
            return new GameOrderCollectHelp(getTime(), quest.getStaticQuest().getDatabaseID());
        }

        public GameOrderHelpFriend orderHelpFriend(PaperListing listing)
        {
            return orderHelpFriend(listing.owner, listing.listing);
        }

        public GameOrderHelpFriend orderHelpFriend(PlayerMarket market, MarketListing listing)
        {
            return orderHelpFriend(market.owner, listing);
        }

        public GameOrderHelpFriend orderHelpFriend(MarketOwner market, MarketListing listing)
        {
            return new GameOrderHelpFriend(getTime(), market.user, listing.marketSlot, listing.itemId, listing.count, listing.price);
        }

        public GameOrderComplete orderComplete(Entity obj)
        {
            return new GameOrderComplete(getTime(), obj.getInstanceId());
        }

        public GameOrderCancel orderCancel(Entity obj)
        {
            return new GameOrderCancel(getTime(), obj.getInstanceId());
        }

        /// <summary>
        /// Marks the current queue so that checkCommandQueue sends it on the next update.
        /// </summary>
        public void internalForceCommandsNow()
        {
            currentQueue.addImmediateCommand();
        }

        /// <summary>
        /// Shared tail after a local run. The command joins the current queue and resets the wait
        /// timer. Immediate types, checked on the child of a diamond-buy command, mark the queue
        /// for immediate sending; type 1109 does so only when no ad credit is left. The queue is
        /// flagged dirty, and finished quests are then collected, which can enqueue further
        /// commands in turn.
        /// </summary>
        protected void postprocessEnqueueCommand(ServerCommand command)
        {
            currentQueue.Add(command);
            lastCommandTime.internalSetTime(now().getLong());
            ServerCommand sentCommand = command;
            if (sentCommand.commandType() == 101)
            {
                sentCommand = ((GameDiamondsBuyMissing)command).ChildCommand;
            }
            if (ImmediateCommands.Contains(sentCommand.commandType()))
            {
                currentQueue.addImmediateCommand();
            }
            else if (sentCommand.commandType() == 1109)
            {
                if (getActivePlayer().getInventory().count(AdCoinID()) <= 0)
                {//You must have at least one ad credit. (Other that possible edge cases that don't seem to be possible.)
                    currentQueue.addImmediateCommand();
                }
            }

            setDirtyCommandQueue();
            setDirtyPrimary();

            checkInvisibleQuests();
        }

        /// <summary>
        /// Records that a replay is running for the length of the base call, then restores the
        /// previous value so nested calls unwind correctly.
        /// </summary>
        protected override List<MetricsData> processCommandQueue(ServerCommandQueueBase commandQueue)
        {
            bool oldState = processingActive;
            processingActive = true;

            List<MetricsData> result = base.processCommandQueue(commandQueue);

            processingActive = oldState;
            return result;
        }

        /// <summary>
        /// Local execution path. The command runs on the active player, the level, XP and RNG after
        /// it are recorded when the debug attributes ask, then it is queued and CommandExecuted is
        /// raised. The command is queued after it has changed the active player.
        /// </summary>
        protected void enqueueCommand(ServerCommand command)
        {
            if (processingActive)
            {
                debugPrintWarningCommand("enqueing command durring queue processing: {0} from command: {1}", command.valid(getActivePlayer()), command.toJson().toString());
            }
            if (command != null)
            {
                processGameCommand(command);

                if (getCombinedCommandAttribute().getDebugSetting("DEBUG_PLAYER_XP") != 0)
                {
                    command.playerLevelAfter = getActivePlayer().getLevel();
                    command.playerXpAfter = getActivePlayer().getInventory().count(XPID());
                }
                if (getCombinedCommandAttribute().getDebugSetting("DEBUG_PLAYER_RNG") != 0)
                {
                    command.rngAfter = new RNG(getActivePlayer().questRNG);
                }

                postprocessEnqueueCommand(command);
                if (CommandExecuted != null)
                {
                    CommandExecuted(command);
                }
            }
        }

        /// <summary>
        /// Request ids carried in AuthRequest, chosen by makeAuthSession, LoadPreset and
        /// askServerAboutDLC.
        /// </summary>
        const int LOGIN_NEW_USER = 10;
        const int ADMIN_VERIFY = 100;
        const int ADMIN_LOAD_PRESET = 7;
        const int DLC_SYNC = 8;

        /// <summary>
        /// Always true offline. Online it returns false without login information and true with an
        /// auth session. Otherwise it starts a login request with the current kick value and
        /// returns false, so callers simply try again on a later update.
        /// </summary>
        protected bool checkAuthSession()
        {
            if (disableServer)
            {
                return true;
            }

            if (!HasLoginInformation)
            {
                return false;
            }
            else if (authSession != null)
            {
                return true;
            }
            else
            {
                makeAuthSession(getActiveUserId(), false, kickValue);
                return false;
            }
        }

        /// <summary>
        /// A normal login reports the previous session and sequence, whether a queue was left
        /// unacknowledged, and the cached coupon and QUANERO versions, so the server can decide what to
        /// resend. The kick value is -1 when the user chose to take over an existing session.
        /// </summary>
        protected void makeAuthSession(string userID, bool admin, int kick)
        {
            // An admin login goes through sendAuthRequest with only the static data version. A
            // normal login needs lastSaveSnapshot to be loaded, because its session and sequence
            // indices are read from it.
            if (admin)
            {
                sendAuthRequest(ADMIN_VERIFY, userID, getStaticDataVersion());
            }
            else
            {
                AuthRequest request = createAuthRequest(LOGIN_NEW_USER, userID, getStaticDataVersion());
                request.previousSession = lastSaveSnapshot.getInfo().loadedSessionIndex;
                request.previousSequence = lastSaveSnapshot.getInfo().loadedSequenceIndex;
                if (lastSavedQueue != null)
                {
                    request.previousSessionAttemptedQueues = 1;
                }
                request.couponVersionId = getCouponsVersionId();
                request.quaneroTimestamp = getQUANEROTimestamp();
                request.kick = kick;
                sendActualAuthRequest(request);
                connectionStatus.loginAttempted();
            }
        }

        private string getCurrentUserToken()
        {
            if (HasLoginInformation)
            {
                return loginInformation.token;
            }

            return null;
        }

        //SERVER -> CLIENT TWO WAY COMMUNICATION

        public AuthRequest createAuthRequest(int requestId, string userId, int staticDataVersion)
        {
            if (requestId == LOGIN_NEW_USER)
            {
                debugPrintCommand("AuthRequest.AUTH_LOGIN ");
            }
            checkHardwareInfo();


            AuthRequest request = new AuthRequest(requestId, userId, device, getClientVersion(), staticDataVersion, QUANEROLocalizationGlobal.Instance.manager.CurrentLanguageString);

            if (loadedClientVersion != getClientVersion())
            {
                request.previousClientVersion = loadedClientVersion;
            }
            if (loadedStaticDataVersion != getStaticDataVersion())
            {
                request.previousStaticDataVersion = loadedStaticDataVersion;
            }
            return request;
        }

        /// <summary>
        /// Sends only when no auth request is pending and the connection status allows a send now;
        /// otherwise the request is dropped, and a later call builds a new one. The token goes in a
        /// header. A GET sent after a 405 carries no form data. The response goes to
        /// onAuthResponse.
        /// </summary>
        public void sendActualAuthRequest(AuthRequest request)
        {
            if (disableServer)
            {
                return;
            }
            if (!HasLoginInformation)
            {
                return;
            }

            if (authRequest == null && connectionStatus.timeToSend(internalNowCalanderTime()))
            {
                connectionStatus.packetSent();
                WWWForm form = new WWWForm();

                debugPrintCommand("auth request: {0}", request.toJson().toString());
                form.AddField(REQUEST_DATA_KEY, request.toJson().toString());

                if (authRequestTryGET)
                {
                    authRequest = new SOLVEDEXWebRequest("GET", AuthAddress);
                }
                else
                {
                    authRequest = new SOLVEDEXWebRequest(AuthAddress, form);
                }

                authRequest.headers.Add("Bearer", getCurrentUserToken());
                authRequest.Send(onAuthResponse);

                SendMetricEvent("auth_request", REQUEST_KEY, request.requestId.ToString(), "body", request.toJson().toString());
            }
        }

        /// <summary>
        /// Checks the pending request and the send timing before building the request, so no
        /// request is built when it could not be sent.
        /// </summary>
        public void sendAuthRequest(int requestId, string userId, int staticDataVersion)
        {
            if (disableServer)
            {
                return;
            }
            if (!HasLoginInformation)
            {
                return;
            }

            if (authRequest == null)
            {
                if (connectionStatus.timeToSend(internalNowCalanderTime()))
                {
                    sendActualAuthRequest(createAuthRequest(requestId, userId, staticDataVersion));
                }
            }

        }

        /// <summary>
        /// Offline, a version 0 sync is wrapped in a one-element array and passed through
        /// handleServerResponse, so the normal handler sets dlcAvailability. Online, a DLC sync
        /// auth request is sent without a user id.
        /// </summary>
        public void askServerAboutDLC()
        {
            if (disableServer)
            {
                ResponseDLCSync foo = new ResponseDLCSync();
                foo.dlcAddress = null;
                foo.versionId = 0;
                foo.minVersion = 0;
                JsonArrayBuilder jab = JsonFactory.createArrayBuilder();
                jab.add(foo.toJson());
                string jsonString = jab.build().toString();
                debugPrintCommand("DLC auth response was: {0}", jsonString);
                handleServerResponse(jsonString);
            }
            else
                sendAuthRequest(DLC_SYNC, null, getStaticDataVersion());
        }

        /// <summary>
        /// Admin path that needs an auth session. It posts a preset load with the preset name as an
        /// extra form field. It replaces any pending authRequest reference, so a reply to an
        /// earlier request then fails the reference check in onAuthResponse.
        /// </summary>
        public void LoadPreset(string presetName)
        {
            if (checkAuthSession())
            {
                checkHardwareInfo();

                WWWForm form = new WWWForm();

                AuthRequest request = new AuthRequest(ADMIN_LOAD_PRESET, getActiveUserId(), device, ClientVersion.Revision, getStaticDataVersion(), QUANEROLocalizationGlobal.Instance.manager.CurrentLanguageString);
                debugPrintCommand("auth request: {0}", request.toJson().toString());
                form.AddField(REQUEST_DATA_KEY, request.toJson().toString());

                form.AddField("preset", presetName);

                if (authRequestTryGET)
                {
                    authRequest = new SOLVEDEXWebRequest("GET", AuthAddress);
                }
                else
                {
                    authRequest = new SOLVEDEXWebRequest(AuthAddress, form);
                }

                authRequest.headers.Add("Bearer", getCurrentUserToken());
                authRequest.Send(onAuthResponse);
            }
        }

        private void forcePlayerSync()
        {
            needPlayerSync = true;
            checkPlayerSync();
        }

        /// <summary>
        /// Syncs when no player exists, when a sync is wanted and auth is ready, or in the final
        /// online case. With a player loaded, evaluating checkAuthSession here may itself start a
        /// login when there is no session.
        /// </summary>
        private void checkPlayerSync()
        {
            if (getActivePlayer() == null || (needPlayerSync && checkAuthSession()) || (authSession == null && checkAuthSession() && !disableServer))
            {
                realPlayerSync();
            }
        }

        /// <summary>
        /// Offline, rereads the local save instead of syncing. Online, unless a command request is
        /// in flight, it sends one player-sync request carrying a hash of the expected server state
        /// and the snapshot's session and sequence indices.
        /// </summary>
        private void realPlayerSync()
        {
            if (disableServer)
            {
                if (load_player_state)
                {
                    if (HasLoginInformation)
                    {
                        loadState(playerSaveFileName());
                    }
                    else
                    {
                        loadState(STATIC_USER_ID);
                    }
                }
                else
                {
                    loadState(STATIC_USER_ID);
                }
                needPlayerSync = false;
                return;
            }
            if (commandRequest == null)
            {
                JsonArrayBuilder arrayBuilder = JsonFactory.createArrayBuilder();
                JsonObjectBuilder stateBuilder = JsonFactory.createObjectBuilder();
                stateBuilder.add(REQUEST_KEY, REQUEST_PLAYER_SYNC);
                StateSync state = new StateSync();
                state.md5 = md5(expectedServerState());
                state.sessionIndex = lastSaveSnapshot.getInfo().loadedSessionIndex;
                state.sequenceIndex = lastSaveSnapshot.getInfo().loadedSequenceIndex;
                stateBuilder.add(REQUEST_DATA_KEY, state.toJson());
                arrayBuilder.add(stateBuilder);
                debugPrintCommand("syncing: {0}", arrayBuilder.build().toString());
                sendCommandRequest(arrayBuilder.build().toString());
            }
        }

        //HANDLE RESPONSE DATA
        public void internalHandleSyncState(PlayerState stateData)
        {
            needPlayerSync = false;
            if (stateData != null)
            {
                needPlayerSync = false;
                resetPlayerState(stateData);
                GameStateManager.Instance.SyncPlayerState();
                setSaveStateAsDirty();
            }
        }

        /// <summary>
        /// Server state is read with this build's client version and installed through the same
        /// path as a login sync.
        /// </summary>
        protected void handlePlayerState(ResponsePlayerState data)
        {
            if (data.stateData != null)
            {
                internalHandleSyncState(new PlayerState(getClientVersion(), data.stateData));
            }
        }

        /// <summary>
        /// Aligns local server time with the time the server reported.
        /// </summary>
        protected void handleClock(ResponseClock data)
        {
            ServerTime serverTime = new ServerTime(data.time);
            internalupdateServerSync(serverTime);
        }

        /// <summary>
        /// If the auth plugin reports a different user, kickUser resets the whole game with no
        /// message. Otherwise only the new id and token are stored.
        /// </summary>
        protected void OnAuthLoginSuccess(AuthClientLoginData loginData)
        {
            if (loginData.userChanged)
            {
                kickUser(null);
                return;
            }

            loginInformation = new LoginInformation
            {
                userGameId = loginData.userGameId,
                token = loginData.token,
            };
        }

        /// <summary>
        /// Any auth error resets the game and shows the login failure message afterwards.
        /// </summary>
        protected void OnAuthLoginError(AuthClientPlugin.AuthClientError errorCode, string errorMessage)
        {
            kickUser("GAME_SERVER_LOGIN_FAILED");
        }

        protected void OnAuthLogout()
        {
        }

        /// <summary>
        /// Drops the credentials, which stops update until OnAuthLoginSuccess stores new ones, asks
        /// the plugin to log in silently, and clears the session so the next check logs in again.
        /// </summary>
        protected void handleRequireAuth(ResponseRequireAuth data)
        {
            loginInformation = new LoginInformation
            {
                userGameId = null,
                token = null,
            };
            SOLVEDEXAuth.Instance.silentLogin();
            authSession = null;
            connectionStatus.loginRequired();
        }

        public delegate void OnNewDLCDelegate(ResponseDLCSync dlc);
        public event OnNewDLCDelegate OnNewDLC;
        /// <summary>
        /// Stores the sync so that update stops asking, and tells listeners about the new DLC data.
        /// </summary>
        protected void handleDLCSync(ResponseDLCSync data)
        {
            dlcAvailability = data;
            if (OnNewDLC != null)
                OnNewDLC(data);
        }

        protected void handleCouponData(ResponseCouponData data)
        {
            couponList = data.couponList;
        }

        protected void handleQUANEROData(ResponseQUANEROData data)
        {
            setQUANERO(data.quanero);
        }

        /// <summary>
        /// Builds the common fields: the id under two keys, the display name, the level, and the
        /// account creation date when known. It then copies the caller's data over them, so the
        /// caller's values win on a clash.
        /// </summary>
        public static void SendMetricEvent(string eventName, string userGameId, Dictionary<string, string> metricsData)
        {
            Dictionary<string, string> metricsDataDictionary = new Dictionary<string, string>();
            
			if (!string.IsNullOrEmpty(userGameId))
			{
			    metricsDataDictionary["user_game_id"] = userGameId;
			    metricsDataDictionary["solvedex_id"] = userGameId;
			}
			
            if (ReliableLoginInfo.Instance.DisplayName != null)
                metricsDataDictionary["display_name"] = ReliableLoginInfo.Instance.DisplayName;

            if (ReliableLoginInfo.Instance.Level != -1)
                metricsDataDictionary["level"] = ReliableLoginInfo.Instance.Level.ToString();

            if (InstanceExists)
            {
                PlayerState player = Instance.getActivePlayer();
                if (player != null && player.getInfo().getDateCreated() != 0)
                    metricsDataDictionary["date_created"] = player.getInfo().getDateCreated().ToString(); ;
            }

            if (metricsData != null)
            {
                foreach (var kvp in metricsData)
                {
                    metricsDataDictionary[kvp.Key] = kvp.Value;
                }
            }

            metrics.SOLVEDEXMetrics.LogEvent(eventName, metricsDataDictionary);
        }

        /// <summary>
        /// Uses the auth plugin's id when it has one; otherwise sends without an id.
        /// </summary>
        public static void SendMetricEvent(string eventName, Dictionary<string, string> metricsData)
        {
            if (!string.IsNullOrEmpty(SOLVEDEXAuth.Instance.UserGameId))
            {
                SendMetricEvent(eventName, SOLVEDEXAuth.Instance.UserGameId, metricsData);
            }
            else
            {
                SendMetricEvent(eventName, (string)null, metricsData);
            }
        }

        /// <summary>
        /// Pairs the flat arguments into keys and values. An odd count is logged and nothing is
        /// sent. Example: SendMetricEvent("e", "a", "1", "b", "2") sends a=1 and b=2. The logged-in
        /// id is preferred over the plugin's id.
        /// </summary>
        public static void SendMetricEvent(string eventName, params string[] kvp)
        {
            if ((kvp.Length & 1) != 0)
            {
                Debug.LogErrorFormat("Failed to send metric {0} because key/values were out of sync: {1}", eventName, kvp.Length);
                return;
            }

            Dictionary<string, string> metricsData = new Dictionary<string, string>();
            for (int i = 0; i < kvp.Length; i += 2)
            {
                metricsData[kvp[i]] = kvp[i + 1];
            }

            if (InstanceExists && !string.IsNullOrEmpty(Instance.loginInformation.userGameId))
            {
                SendMetricEvent(eventName, Instance.loginInformation.userGameId, metricsData);
            }
            else
            {
                SendMetricEvent(eventName, metricsData);
            }
        }

        /// <summary>
        /// Completes a login. It records a first-play metric on session index 1, creates the auth
        /// session, and takes the server's session id and index with sequence 0. State sent by the
        /// server is installed and both queues dropped, a new queue is started if needed, and the
        /// combined attributes are rebuilt. The indices are then stored on both players and state
        /// is flagged for saving.
        /// </summary>
        protected void handleLoginSuccessful(ResponseLoginSuccessful data)
        {
            debugPrintCommand("handleLoginSuccessful");
            connectionStatus.loginSuccessful();

            SOLVEDEXTapjoyEvents.TrackEvent("user_login");

            if (data.sessionIndex == 1 && HasLoginInformation)
            {
                string eventName = "user_first_play";
                Dictionary<string, string> metricsData = new Dictionary<string, string>();
                metricsData.Add("user_game_id", userGameID);
                metricsData.Add("solvedex_id", userGameID);
                metricsData.Add("level", 1.ToString());
                metricsData.Add("active_time", 0.ToString());
                metricsData.Add("date_created", data.dateCreated.getLong().ToString());


                metrics.SOLVEDEXMetrics.LogEvent(eventName, metricsData);
            }

            authSession = new AuthSession(getActiveUserId());
            currentSessionId = data.sessionId;
            currentSessionIndex = data.sessionIndex;
            currentSequenceIndex = 0;

            if (data.playerSync != null)
            {
                internalHandleSyncState(new PlayerState(getClientVersion(), data.playerSync));
                lastSavedQueue = null;
                currentQueue = null;
            }

            if (currentQueue == null)
            {
                currentQueue = startNextSession(data.sessionId, data.sessionIndex);
            }
            combinedCommandAttribute = currentDefaultAttributes.deepCopy(getDataFormatVersion());

            if (lastSavedQueue != null)
            {//purge last command if the last command was accepted by the server in the past, but now its not.
                // Example: if the server has seen sequence 5 but the save recorded 4, the sequence
                // becomes -1, so transmitCommandQueue numbers the next queue 0.
                if (data.prevSequenceIndex > lastSaveSnapshot.getInfo().loadedSequenceIndex)
                {
                    currentSequenceIndex = -1;
                }
                setDirtyCommandQueue();
                setDirtyPlayerSessionInfo();
            }

            lastSaveSnapshot.getInfo().loadedSessionIndex = currentSessionIndex;
            lastSaveSnapshot.getInfo().loadedSequenceIndex = currentSequenceIndex;
            Instance.getActivePlayer().getInfo().loadedSessionIndex = currentSessionIndex;
            Instance.getActivePlayer().getInfo().loadedSequenceIndex = currentSequenceIndex;
            setDirtyCommandQueue();
            setDirtySessionData();
            setDirtyPlayerSessionInfo();
        }

        /// <summary>
        /// The commands returned by the server run on the active player. The sent queue and those
        /// commands are then replayed on the snapshot, and a full save is flagged.
        /// </summary>
        protected virtual void handleCommandsAccepted(ResponseCommandsAccepted commandsAccepted)
        {
            ServerCommandQueue lastToProcess = commandsAccepted.commands;
            if (lastToProcess != null)
            {
                processCommandQueue(lastToProcess);
            }
            internalFlattenSavedSnapshot(lastToProcess);
            setDirtySnapshot();
        }

        /// <summary>
        /// A rejection discards local trust in the state, and a full sync replaces it.
        /// </summary>
        protected void handleCommandsRejected(ResponseCommandsRejected response)
        {
            forcePlayerSync();
        }

        /// <summary>
        /// Dispatches on the error id. 16 shows whichever already-logged-in popup exists and pauses
        /// until the user chooses. 8 kicks the user with a login failure message. 13 sends the user
        /// to the store page. 15 is ignored. 17 and 102 show the server's message and unpause on
        /// dismissal, 102 first reporting a failed visit. 101 and any other id show a notice whose
        /// dismissal resets the game.
        /// </summary>
        protected void handleError(ResponseError response)
        {
            debugPrintCommand("response error #{0} mesage: {1}", response.errorId, response.message);
            if (response.errorId == 16)
            {
                AlreadyLoggedInPopupScript popup = null;
                if (UIManager.Instance.HasMenu("menu_popup_already_logged"))
                {
                    GameObject menu = UIManager.Instance.PushMenu("menu_popup_already_logged", UIManager.Instance.frontPopupRoot);
                    popup = menu.GetComponent<AlreadyLoggedInPopupScript>();
                }
                else if (UIManager.Instance.HasMenu("menu_popup_login_already_logged"))
                {
                    GameObject menu = UIManager.Instance.PushMenu("menu_popup_login_already_logged", UIManager.Instance.frontPopupRoot);
                    popup = menu.GetComponent<AlreadyLoggedInPopupScript>();
                }

                // If neither menu exists, nothing is shown and the backend is not paused.
                if (popup != null)
                {
                    popup.Init();
                    popup.OptionSubmission += handleError_KickRequest;
                    backendPaused = true;
                }
            }
            else if (response.errorId == 8)
            {
                kickUser("GAME_SERVER_LOGIN_FAILED");
            }
            else if (response.errorId == 101)
            {
                GameObject menu = UIManager.Instance.DisplayNotification("INVALID_DLC_VERSION");
                NotificationScript script = menu.GetComponent<NotificationScript>();
                script.NotificationDismissed += handleError_NotificationDismissed;
                backendPaused = true;
            }
            else if (response.errorId == 13)
            {
                GameObject menu = UIManager.Instance.DisplayNotification("NOTIFICATION_INVALID_CLIENT_VERSION");
                NotificationScript script = menu.GetComponent<NotificationScript>();
                script.NotificationDismissed += handleInvalidClient_NotificationDismissed;
                backendPaused = true;
            }
            else if (response.errorId == 15)
            {
                // Do nothing
            }
            else if (response.errorId == 17)
            {
                GameObject menu = UIManager.Instance.DisplayNotification(response.message);
                NotificationScript script = menu.GetComponent<NotificationScript>();
                script.NotificationDismissed += handleError_SimpleNotificationDismissed;
                backendPaused = true;
            }
            else if (response.errorId == 102)
            {
                triggerVisitUpdate(false);
                GameObject menu = UIManager.Instance.DisplayNotification(response.message);
                NotificationScript script = menu.GetComponent<NotificationScript>();
                script.NotificationDismissed += handleError_SimpleNotificationDismissed;
                backendPaused = true;
            }
            else
            {
                GameObject menu = UIManager.Instance.DisplayNotification(response.message);
                NotificationScript script = menu.GetComponent<NotificationScript>();
                script.NotificationDismissed += handleError_NotificationDismissed;
                backendPaused = true;
            }
        }

        private void handleError_SimpleNotificationDismissed(NotificationScript sender)
        {
            sender.NotificationDismissed -= handleError_SimpleNotificationDismissed;
            backendPaused = false;
        }

        /// <summary>
        /// Dismissal resets the whole game, so the next session starts from a fresh login and load.
        /// </summary>
        private void handleError_NotificationDismissed(NotificationScript sender)
        {
            sender.NotificationDismissed -= handleError_NotificationDismissed;
            backendPaused = false;
            this.resetState();
        }

        /// <summary>
        /// A kickValue of -1 makes the next login ask to take over the other session. The retry
        /// count is zeroed so that the connection status starts counting again.
        /// </summary>
        private void handleError_KickRequest(AlreadyLoggedInPopupScript sender, bool kickUser)
        {
            sender.OptionSubmission -= handleError_KickRequest;
            backendPaused = false;
            kickValue = kickUser ? -1 : 0;
            connectionStatus.retryCount = 0;
        }

        /// <summary>
        /// The backend stays paused after the store page opens, so this build sends no further
        /// requests.
        /// </summary>
        private void handleInvalidClient_NotificationDismissed(NotificationScript sender)
        {
            sender.NotificationDismissed -= handleInvalidClient_NotificationDismissed;
            string url = null;
			url = GOOGLE_APP_STORE_URL;

            Application.OpenURL(url);
            backendPaused = true;
        }

        /// <summary>
        /// Logs out of the auth plugin, records whether there is a message to show after the reset,
        /// and resets. With a null message, no error is shown after the reset.
        /// </summary>
        private void kickUser(string message)
        {
            SOLVEDEXAuth.Instance.logout();

            loginError = (message != null);
            loginErrorMessage = message;

            resetState();
        }

        /// <summary>
        /// Single entry point for auth and game replies. Anything that does not start with '[' is
        /// ignored. Each element becomes a ResponseData, and its registered handler is invoked by
        /// reflection; unknown types, or types without a handler, are only logged. packetReceived
        /// is reported only when no element had response type 2. State is saved after all handlers
        /// have run.
        /// </summary>
        protected void handleServerResponse(string jsonString)
        {
            if (jsonString == null || jsonString.Length < 1 || jsonString.ToCharArray()[0] != '[')
            {
                return;//An acceptable response is a non-empty array.
            }

            int responseCount = 0;
            JsonReader jreader = JsonReader.createReader(jsonString);
            JsonArray responseArray = jreader.readArray();
            for (int ii = 0; ii < responseArray.size(); ii++)
            {
                JsonObject jsonObject = responseArray.getJsonObject(ii);
                ResponseData receivedData = createResponse(jsonObject);
                if (receivedData != null && receivedData.responseType() == 2)
                {
                    responseCount++;
                }
                if (receivedData != null && responseCallback.ContainsKey(receivedData.responseType()))
                {
                    int key = receivedData.responseType();
                    responseCallback[key].Invoke(this, new object[] {
                        receivedData
                    });
                }
                else
                {
                    int type = jsonObject.getInt("type");
                    debugPrintCommand("unhandled response type #{0} json={1}", type, jsonObject.toString());
                }
            }

            if (responseCount == 0)
            {
                connectionStatus.packetReceived();
            }

            saveState();
        }

        protected void handleMailResponse(ResponseMailData data)
        {
        }

        protected void handleNewMailCountResponse(ResponseMailNew data)
        {
            if (data.amountNew > 0)
            {
                triggerMailboxUpdate(true);
            }
            // The game state doesn't need to know about this value.
        }

        /// <summary>
        /// Merges newly delivered reward mail into both mailboxes and advances the auto-collect
        /// mark. It then gathers uncollected mail from the three ad reward senders and shows it in
        /// the rewards popup. Exceptions are logged here, so they do not leave the handler.
        /// Example: with a mark of 100, mail at 150 and then 120 are both added, since filtering
        /// uses the starting mark, and the mark ends at 150.
        /// </summary>
        protected void handleTapjoyRewardResponse(ResponseTapjoyRewards data)
        {
            try
            {
                Mailbox playerMailbox = Instance.getActivePlayer().mailbox;

                if (data.mailbox != null)
                {
                    long lastMailId = playerMailbox.lastCheckedAutoCollect.getLong();
                    long latestMailTime = 0;
                    foreach (Mail m in data.mailbox.mail)
                    {
                        if (!Instance.getActivePlayer().mailbox.containsMailWithID(m.id) &&
                             m.startTime > lastMailId)
                        {
                            playerMailbox.addMail(m);
                            // The snapshot gets its own copy rebuilt from JSON, so the two
                            // mailboxes do not share Mail objects.
                            lastSaveSnapshot.mailbox.addMail(new Mail(this.dataFormat, m.toJson().build()));
                            latestMailTime = m.startTime;
                        }

                        if (latestMailTime > playerMailbox.lastCheckedAutoCollect.getLong())
                        {
                            playerMailbox.lastCheckedAutoCollect = new ServerTime(latestMailTime);
                            lastSaveSnapshot.mailbox.lastCheckedAutoCollect = new ServerTime(latestMailTime);
                        }
                    }
                }

                Mailbox tapjoyMailbox = new Mailbox();
                foreach (Mail m in playerMailbox.mail)
                {
                    if (m.senderId == "tapjoy" || m.senderId == "adcolony" || m.senderId == "supersonic")
                    {
                        if (!m.collected)
                        {
                            tapjoyMailbox.addMail(m);
                        }
                    }
                }

                GameObject go = UIManager.Instance.QueueMenu("menu_popup_tapjoy_rewards");
                TapjoyNotificationScript tns = go.GetComponent<TapjoyNotificationScript>();
                tns.mailbox_ = tapjoyMailbox;
                tns.player = getActivePlayer();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected void handleAccountDeleted(ResponseAccountDeleted data)
        {
        }

        /* Client Specific Delegates */

        private void onAuthResponse(IWebRequest request)
        {
            if (!object.ReferenceEquals(inst, this))
            {
                SendMetricEvent("auth_request_fail", "status", "0", "game_reset", "0");
                UnityEngine.Debug.LogError("GameServerState was reset while there was a pending communication.");
                return;
            }

            if (!object.ReferenceEquals(request, authRequest) || authRequest == null)
            {
                SendMetricEvent("auth_request_fail", "status", "0", "no_request", "0");
                return;
            }

            authRequestTryGET = false;
            kickValue = 0;

            // A 405 status makes the next auth request use GET.
            if (authRequest.response != null && authRequest.response.Bytes != null && authRequest.response.status == 405 && authRequest.response.status == 405)
                authRequestTryGET = true;

            IWebResponse response = authRequest.response;
            if (response != null && response.status >= 200 && response.status <= 299)
            {
                SendMetricEvent("auth_request_success", "status", response.status.ToString());
                string jsonString = System.Text.Encoding.UTF8.GetString(response.Bytes);
                debugPrintCommand("auth response was: {0}", jsonString);
                authRequest = null;
                handleServerResponse(jsonString);
                authRequestReattempts = 0;
            }
            else
            {
                SendMetricEvent("auth_request_fail", "status", response == null ? "0" : response.status.ToString(), "attempts", authRequestReattempts.ToString());
                authRequestReattempts++;
                if (authRequestReattempts >= 3)
                {
                    GameObject menu = UIManager.Instance.DisplayNotification("SERVER_UNABLE_TO_PROCESS_AUTH");
                    NotificationScript script = menu.GetComponent<NotificationScript>();
                    script.NotificationDismissed += solvedexAuth_NotificationDismissed;
                    backendPaused = true;
                }
            }

            authRequest = null;
        }

        /// <summary>
        /// Same guards as onAuthResponse. Only status 200 is handled as success; any other status,
        /// or an empty body, records a connection error. The request is cleared on both paths, and
        /// pending in-app purchases are collected after every completed request.
        /// </summary>
        protected void onCommandRequest(IWebRequest request)
        {
            if (!object.ReferenceEquals(inst, this))
            {
                SendMetricEvent("game_request_fail", "status", "0", "game_reset", "0");
                UnityEngine.Debug.LogError("GameServerState was reset while there was a pending communication.");
                return;
            }

            if (!object.ReferenceEquals(request, commandRequest) || commandRequest == null)
            {
                SendMetricEvent("game_request_fail", "status", "0", "no_request", "0");
                return;
            }
            //Setting this ofter receiving a response ensures that the client doesn't try it at the same time as another request.
            commandRequestTryGET = false;
            overridingCommandQueue = false;
            kickValue = 0;
            if (commandRequest != null)
            {
                if (commandRequest.isDone)
                {
                    if (commandRequest.response != null && commandRequest.response.Bytes != null)
                    {
                        if (commandRequest.response.status == 405)
                        {
                            commandRequestTryGET = true;
                        }
                        string jsonString = System.Text.Encoding.UTF8.GetString(commandRequest.response.Bytes);
                        debugPrintCommand("game response was: {0}", jsonString);
                        if (commandRequest.response.status == 200)
                        {
                            SendMetricEvent("game_request_success", "status", commandRequest.response.status.ToString());
                            handleServerResponse(jsonString);
                        }
                        else
                        {
                            SendMetricEvent("game_request_fail", "status", commandRequest.response.status.ToString());
                            connectionStatus.connectionError();
                        }

                        commandRequest = null;
                    }
                    else
                    {
                        SendMetricEvent("game_request_fail", "status", "0");
                        connectionStatus.connectionError();
                    }

                    commandRequest = null;
                    SingletonBehaviour<IAPHandler>.Instance.collectIAP();
                }
            }
        }

        /// <summary>
        /// True while a command request is out or an overridden queue has not been answered yet.
        /// </summary>
        public bool overrideCommandQueueBusy()
        {
            return commandRequest != null || overridingCommandQueue;
        }

        /// <summary>
        /// Replaces the current queue with the caller's, keeping the session id, index and
        /// sequence, and marks it for immediate sending. The commands of the replaced queue are not
        /// carried over.
        /// </summary>
        public void overrideCommandQueue(ServerCommandQueue queue)
        {
            overridingCommandQueue = true;
            queue.sessionId = currentQueue.sessionId;
            queue.sessionIndex = currentQueue.sessionIndex;
            queue.sequenceIndex = currentQueue.sequenceIndex;
            currentQueue = queue;
            currentQueue.addImmediateCommand();
        }

        /// <summary>
        /// Decides on each update whether to send. Nothing is sent while a command request is out.
        /// In outdated mode, pending queues are sent until none remain; then versions and indices
        /// are reset on both players, everything is saved and a fresh login is required. Otherwise
        /// it sends when a queue awaits confirmation, an immediate command is queued, or a
        /// threshold trips.
        /// </summary>
        protected void checkCommandQueue()
        {
            if (commandRequest != null)
            {
                return;
            }

            // Outdated queues are sent without the usual thresholds, so that they reach the server
            // before the version change is applied.
            if (attemptSyncOutdatedCommands)
            {
                if (lastSavedQueue != null || !currentQueue.isEmpty())
                {
                    transmitNextQueue();
                }
                else
                {
                    attemptSyncOutdatedCommands = false;
                    authSession = null;
                    loadedClientVersion = getClientVersion();
                    loadedStaticDataVersion = getStaticDataVersion();
                    currentSessionIndex = 0;
                    currentSequenceIndex = 0;
                    lastSaveSnapshot.getInfo().loadedSessionIndex = 0;
                    lastSaveSnapshot.getInfo().loadedSequenceIndex = 0;
                    getActivePlayer().getInfo().loadedSessionIndex = 0;
                    getActivePlayer().getInfo().loadedSequenceIndex = 0;
                    getActivePlayer().updateStaticDataVersion(Instance.getTime(), getClientVersion(), getStaticDataVersion());
                    lastSaveSnapshot.updateStaticDataVersion(Instance.getTime(), getClientVersion(), getStaticDataVersion());
                    getActivePlayer().getInfo().setStaticDataVersion(getStaticDataVersion());
                    getActivePlayer().getInfo().setClientVersion(getClientVersion());
                    lastSaveSnapshot.getInfo().setStaticDataVersion(getStaticDataVersion());
                    lastSaveSnapshot.getInfo().setClientVersion(getClientVersion());
                    setSaveStateAsDirty();
                    connectionStatus.loginRequired();
                }
            }
            else if (lastSavedQueue != null
            || currentQueue.containedImmediateCommands() > 0
                || ((lastCommandTime.elapsedSeconds(now()) > combinedCommandAttribute.targetDelay && currentQueue.commandCount() > combinedCommandAttribute.targetQueue)
                        || ((lastCommandTime.elapsedSeconds(now()) > combinedCommandAttribute.warnDelay) && !currentQueue.isEmpty())
                        || currentQueue.commandCount() > combinedCommandAttribute.warnQueue))
            {
                transmitNextQueue();
            }
        }

        /// <summary>
        /// Follows the connection's send timing and needs an auth session. A queue still awaiting
        /// confirmation is resent before any new commands are flushed.
        /// </summary>
        protected void transmitNextQueue()
        {
            if (!connectionStatus.timeToSend(internalNowCalanderTime()))
            {
                return;
            }
            if (checkAuthSession())
            {
                if (lastSavedQueue != null)
                {
                    transmitCommandQueue(lastSavedQueue);
                    lastCommandTime.internalSetTime(now().getLong());
                    // With a target delay below 2, the timer is moved forward, so the delay rules
                    // wait at least 2 real seconds. Example: targetDelay 0 moves the timer 2
                    // seconds ahead.
                    if(combinedCommandAttribute.targetDelay < 2)
                    {
                        lastCommandTime.addSeconds(2-combinedCommandAttribute.targetDelay);
                    }
                }
                else
                {
                    flushCommandQueue();
                }
            }
        }

        /// <summary>
        /// Stamps the queue with the current session and the next sequence number, wraps it as a
        /// submit request and sends it, with any extra request objects appended. Example: current
        /// sequence 4 sends 5.
        /// </summary>
        protected void transmitCommandQueue(ServerCommandQueue transmitingQueue, JsonArrayBuilder requests = null, JsonArray postProcess = null)
        {
            if (requests == null)
            {
                requests = JsonFactory.createArrayBuilder();
            }
            JsonObjectBuilder commandBuilder = JsonFactory.createObjectBuilder();
            commandBuilder.add(REQUEST_KEY, REQUEST_SUBMIT_COMMANDS);
            transmitingQueue.sessionId = currentSessionId;
            transmitingQueue.sessionIndex = currentSessionIndex;
            transmitingQueue.sequenceIndex = currentSequenceIndex + 1;
            commandBuilder.add(REQUEST_DATA_KEY, transmitingQueue.toJson());
            requests.add(commandBuilder.build());
            if (postProcess != null)
            {
                for (int i = 0; i < postProcess.size(); i++)
                {
                    requests.add(postProcess.getJsonObject(i));
                }
            }
            debugPrintCommand("trying to Send: {0}", requests.build().toString());
            sendCommandRequest(requests.build().toString());
        }

        /// <summary>
        /// Replaces commandRequest with the new request, so callers check that it is null first.
        /// Nothing is sent without an auth session.
        /// </summary>
        private void sendCommandRequest(string jsonData)
        {
            if (checkAuthSession())
            {
                connectionStatus.packetSent();
                if (commandRequestTryGET)
                {
                    commandRequest = new SOLVEDEXWebRequest("GET", GameAddress);
                }
                else
                {
                    WWWForm form = new WWWForm();
                    form.AddField(REQUEST_DATA_KEY, jsonData);
                    commandRequest = new SOLVEDEXWebRequest(GameAddress, form);
                }

                commandRequest.headers.Add("Bearer", getCurrentUserToken());
                commandRequest.Send(onCommandRequest);
                SendMetricEvent("game_request", REQUEST_KEY, commandRequest.requestId.ToString());
            }
        }

        /// <summary>
        /// Offline, the queue is treated as accepted at once: it becomes lastSavedQueue, is
        /// replayed onto the snapshot, everything is saved, and the new queue is error-checked
        /// against both players. Online it is transmitted and held as lastSavedQueue until the
        /// server answers.
        /// </summary>
        protected void flushCommandQueue()
        {
            if (disableServer)
            {
                internalSendQueueToServer();
                internalFlattenSavedSnapshot(null);
                setSaveStateAsDirty();
                setDirtySnapshot();
                currentQueue.fullErrorCheck(getActivePlayer(), lastSaveSnapshot);
                return;
            }
            if (checkAuthSession())
            {
                // Sends the queue before moving it, because internalSendQueueToServer replaces
                // currentQueue.
                transmitCommandQueue(currentQueue);
                internalSendQueueToServer();
                setDirtyCommandQueue();
                // The combined attributes go back to plain defaults after each online flush.
                combinedCommandAttribute = currentDefaultAttributes.deepCopy(getDataFormatVersion());
            }
        }

        /// <summary>
        /// Only one queue can await confirmation at a time. It becomes lastSavedQueue, and a fresh
        /// queue from startNextQueue takes new commands.
        /// </summary>
        protected void internalSendQueueToServer()
        {
            lastSavedQueue = currentQueue;
            currentQueue = startNextQueue();
        }

        /// <summary>
        /// Gives up unconfirmed work: the active player becomes a deep copy of the snapshot and a
        /// new queue starts.
        /// </summary>
        private void internalRevertToSavedSnapshot()
        {
            setPlayer(lastSaveSnapshot.deepCopy());
            lastSavedQueue = null;
            currentQueue = startNextQueue();
        }

        /// <summary>
        /// Moves the snapshot forward by replaying the sent queue, then any commands the server
        /// returned. The active player is swapped out for the duration and isForFrontEnd is turned
        /// off, so the front-end-only branches in this class are skipped; both are restored
        /// afterwards. The saved session and sequence become those of the sent queue.
        /// </summary>
        private void internalFlattenSavedSnapshot(ServerCommandQueue responseCommands)
        {
            GameServerStateBase.isForFrontEnd = false;
            currentSequenceIndex = lastSavedQueue.sequenceIndex;
            PlayerState activePlayer = getActivePlayer();
            setActivePlayer(lastSaveSnapshot);
            // The queues are rebuilt from JSON, so the replay runs on fresh command objects rather
            // than the ones already run on the active player.
            processCommandQueue(new ServerCommandQueue(lastSavedQueue.toJson()));
            if (responseCommands != null)
            {
                processCommandQueue(new ServerCommandQueue(responseCommands.toJson()));
            }
            lastSaveSnapshot.getInfo().loadedSessionIndex = lastSavedQueue.sessionIndex;
            lastSaveSnapshot.getInfo().loadedSequenceIndex = lastSavedQueue.sequenceIndex;
            currentSequenceIndex = lastSavedQueue.sequenceIndex;
            lastSavedQueue = null;
            setActivePlayer(activePlayer);
            GameServerStateBase.isForFrontEnd = true;
        }

        protected bool isLoggingOut = false;
        /// <summary>
        /// Guarded so that it runs once per instance. It logs out, forces the login options on the
        /// next start, resets the scene without a completion callback and unsubscribes from the
        /// auth plugin.
        /// </summary>
        protected void doLogout()
        {
            if (isLoggingOut)
                return;

            isLoggingOut = true;

            SOLVEDEXAuth.Instance.logout();

            setForceLoginOptions();

            ResetHelper.Reset("Empty", "MainGame", null);

            SOLVEDEXAuth.Instance.Plugin.OnLoginSuccess -= OnAuthLoginSuccess;
            SOLVEDEXAuth.Instance.Plugin.OnLoginError -= OnAuthLoginError;
            SOLVEDEXAuth.Instance.Plugin.OnLogout -= OnAuthLogout;
        }

        /// <summary>
        /// Recording any answer ends the wait for login input.
        /// </summary>
        public void setUserLoginResponse(UserLoginReponse response)
        {
            userLoginResponse = response;
            waitForUserLoginInput = false;
        }

        public static void setForceLoginOptions()
        {
            forceLoginOptions = true;
        }

        public override string getPlatform()
        {
            return Device.getDeviceType();
        }

        public ConnectionStatus ConnectionStatus { get { return connectionStatus; } }


        public SortedDictionary<int, WorldEntity> getEntitiesOnGrid(int islandId, int gridId)
        {
            return getActivePlayer().getGridItems(islandId, gridId);
        }

        public List<WorldEntity> getStoredItems(EntityType type, int islandId)
        {
            return getActivePlayer().getStorageItems(type, islandId);
        }

        /// <summary>
        /// Keeps one entity per entity type on the island, the one with the lowest instance id.
        /// Example: instances 7 and 3 of the same type leave 3.
        /// </summary>
        public Dictionary<int, WorldEntity> getEntityCoinCollectionLookup(int islandId)
        {
            IEnumerable<WorldEntity> islandItems = getIslandItems(islandId);
            Dictionary<int, WorldEntity> entityDbLookup = new Dictionary<int, WorldEntity>();
            foreach (WorldEntity item in islandItems)
            {
                if (!entityDbLookup.ContainsKey(item.getEntityDatabaseID()))
                {
                    entityDbLookup.Add(item.getEntityDatabaseID(), item);
                }
                else if (item.getInstanceId() < entityDbLookup[item.getEntityDatabaseID()].getInstanceId())
                {
                    entityDbLookup[item.getEntityDatabaseID()] = item;
                }
            }
            return entityDbLookup;
        }

        public override int getClientVersion()
        {
            return ClientVersion.Revision;
        }

        /// <summary>
        /// Static data version comes from the global lookup manager, so it follows whatever data is
        /// currently loaded.
        /// </summary>
        public override int getStaticDataVersion()
        {
            return GlobalLookupManager.Instance.currentVersion;
        }

        public override int getDataFormatVersion()
        {
            return dataFormat;
        }

        public void updatePlayerName(string name)
        {
            getActivePlayer().setDisplayName(name);
        }

        internal bool hasIsland(int p)
        {
            return getUIPlayer().hasIsland(p);
        }

        public GameEntityRefreshFavorite refreshFavorites(int instanceId = 0)
        {
            return new GameEntityRefreshFavorite(getTime(), instanceId);
        }

        public GameMailRefresh refreshMailbox()
        {
            return new GameMailRefresh(getTime());
        }

        public GameMailCollect collectMailItem(string mailId, string attachmentId, int chunkId, int x, int y, int islandId, bool flipped)
        {
            return new GameMailCollect(getTime(), mailId, attachmentId, islandId, chunkId, x, y, flipped);
        }

        public GameMailDelete deleteMailItem(string mailId)
        {
            return new GameMailDelete(getTime(), mailId);
        }

        /// <summary>
        /// Joins the ids of viewed mail with a comma after each one; two viewed mails a and b give
        /// a,b,. The result is empty when none are viewed.
        /// </summary>
        public GameMailView updateMail()
        {
            string viewedMail = String.Empty;
            foreach (Mail m in getActivePlayer().mailbox.mail)
            {
                if (m.viewed)
                {
                    viewedMail += m.id + ",";
                }
            }

            return new GameMailView(getTime(), viewedMail);
        }

        public GamePiggybankCollect collectPiggybank(int claimItemId, long count, string mailId)
        {
            return new GamePiggybankCollect(getTime(), claimItemId, count, mailId);
        }

        /// <summary>
        /// Built, offered, validated, and then passed through commandExecute, so it is also dropped
        /// while visiting.
        /// </summary>
        public void refreshAdSegmentData()
        {
            ServerCommand command = new GameAdSegmentData(getTime());
            Instance.applyOffer(command, Instance.findBestOffer(command));

            if (Instance.commandValidate(command) == ServerCommand.ValidationCode.SUCCESS)
            {
                Instance.commandExecute(command);
            }
        }

        public GameEntityRename renameEntity(int instanceId, string name)
        {
            return new GameEntityRename(getTime(), instanceId, name);
        }

        /// <summary>
        /// Counts commands awaiting confirmation plus commands not yet sent.
        /// </summary>
        public int outstandingCommands()
        {
            int commandCount = 0;
            if (lastSavedQueue != null && !lastSavedQueue.isEmpty())
            {
                List<ServerCommand> commands = new List<ServerCommand>(lastSavedQueue.commands());
                commandCount += commands.Count;
            }
            if (currentQueue != null && !currentQueue.isEmpty())
            {
                List<ServerCommand> commands = new List<ServerCommand>(currentQueue.commands());
                commandCount += commands.Count;
            }
            return commandCount;
        }

        /// <summary>
        /// Called by ResetHelper. With inst set to null, the next use of Instance builds a new
        /// object.
        /// </summary>
        virtual public void OnReset()
        {
            bulletinNews.destroy();
            inst = null;
        }

        /// <summary>
        /// Each dismissed ad becomes a command asking the server to check for rewards for that
        /// placement.
        /// </summary>
        public void onAdDidDismiss(string placement, string network, string eventName)
        {
            ServerCommand watchAdResponse = new GameCheckForRewards(placement, network, eventName, Instance.getTime());
            commandExecute(watchAdResponse);
        }

        public List<Offer> getValidToasts()
        {
            return couponList.getValidToasts();
        }

        /// <summary>
        /// Gathers a support report. It includes the user's .sav files, or every .sav file in the
        /// pack when no id is given or none are found, plus account files and the solvedexUnibill
        /// file system. It adds a reflective dump of this object, disk space, system info and the
        /// log monitor's records. Everything goes to CSRSupport at the CSR address; without an id,
        /// the literal USER_GAME_ID is sent.
        /// </summary>
        public static void SendCSRData(string name, string category, string displayName,
            string level, string loginType, string userGameId, string email,
            string subject, string message, string clientVersion, string deviceModel, string os)
        {
            List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();

            string[] playerFiles = null;
            if (!string.IsNullOrEmpty(userGameId))
            {
                playerFiles = VFS.GetFileSystem(packName).find(userGameId + '/', "*.sav", true);
            }
            else
            {
                playerFiles = VFS.GetFileSystem(packName).find(string.Empty, "*.sav", true);
            }
            if (playerFiles == null || playerFiles.Length == 0)
            {
                playerFiles = VFS.GetFileSystem(packName).find(string.Empty, "*.sav", true);
            }

            foreach (string folderName in VFS.GetFileSystem("accounts").find(string.Empty, "account", true))
            {
                files.Add(new KeyValuePair<string, string>("accounts", folderName));
            }

            foreach (string playerFile in playerFiles)
            {
                files.Add(new KeyValuePair<string, string>(packName, playerFile));
            }

            foreach (string playerFile in VFS.GetFileSystem("solvedexUnibill").find(string.Empty, "*.*", true))
            {
                files.Add(new KeyValuePair<string, string>("solvedexUnibill", playerFile));
            }

            Dictionary<string, string> extraFiles = new Dictionary<string, string>();

            if (InstanceExists)
            {
                // The singleton is dumped only if it already exists, so building the report does
                // not create one.
                extraFiles.Add("GameServerState.json", DeepObjectDump((object)Instance).build().toString());
            }

            JsonObjectBuilder extraFileBuilder = GameServerStateBase.getJsonFactory().createObjectBuilder();
            extraFileBuilder.add("freeSpaceInternal", VFSTools.freeDiskSpace(false));
            extraFileBuilder.add("freeSpaceExternal", VFSTools.freeDiskSpace(true));
            extraFileBuilder.add("totalSpaceInternal", VFSTools.totalDiskSpace(false));
            extraFileBuilder.add("totalSpaceExternal", VFSTools.totalDiskSpace(true));
            extraFileBuilder.add("systemInfo", DeepObjectDump(typeof(SystemInfo), null));
            extraFiles.Add("ExtraInfo.json", extraFileBuilder.build().toString());
            extraFiles.Add("Logs.json", CSRLogMonitor.toJson().toString());

            CSRSupport.Address = Instance.CSRAddress;
            if (userGameId != null)
            {
                CSRSupport.SendCSRData("MSM2", name, category, displayName, level, loginType, email, subject, message, clientVersion, deviceModel, os, userGameId, files, extraFiles);
            }
            else
            {
                CSRSupport.SendCSRData("MSM2", name, category, displayName, level, loginType, email, subject, message, clientVersion, deviceModel, os, "USER_GAME_ID", files, extraFiles);
            }
        }

        /// <summary>
        /// Converts each element. Null, strings, ints, longs, bools and enums are added directly.
        /// Nested enumerables recurse at the same depth while depth remains. Other objects are
        /// dumped one level shallower, or turned into strings once the depth runs out.
        /// </summary>
        private static JsonArrayBuilder DeepArrayDump(IEnumerable valueArray, ref List<object> gathered, int maxDepth)
        {
            JsonArrayBuilder result = JsonFactory.createArrayBuilder();
            IEnumerator enumerator = valueArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                object item = enumerator.Current;
                if (item == null)
                {
                    result.add((string)null);
                }
                else if (item.GetType() == typeof(string))
                {
                    result.add((string)item);
                }
                else if (item.GetType() == typeof(int))
                {
                    result.add((int)item);
                }
                else if (item.GetType() == typeof(long))
                {
                    result.add((long)item);
                }
                else if (item.GetType() == typeof(bool))
                {
                    result.add((bool)item);
                }
                else if (item.GetType().IsEnum)
                {
                    result.add(item.ToString());
                }
                else if (item.GetType().GetInterface(typeof(IEnumerable).FullName) != null)
                {
                    if (maxDepth > 0)
                    {
                        result.add(DeepArrayDump(item as IEnumerable, ref gathered, maxDepth));
                    }
                    else
                    {
                        result.add(Convert.ToString(item));
                    }
                }
                else if (item.GetType().IsClass || item.GetType().IsValueType)
                {
                    if (maxDepth > 0)
                    {
                        result.add(DeepObjectDump(item, ref gathered, maxDepth - 1));
                    }
                    else
                    {
                        result.add(Convert.ToString(item));
                    }
                }
                else
                {
                    result.add("UnsupportedType:" + item.GetType().FullName);
                }
            }
            return result;
        }

        /// <summary>
        /// With the default depth of 1, the object and the fields of the objects it references are
        /// dumped; anything deeper is shown as a string.
        /// </summary>
        public static JsonObjectBuilder DeepObjectDump(object instance, int maxDepth = 1)
        {
            List<object> gathered = new List<object>();
            return DeepObjectDump(instance, ref gathered, maxDepth); ;
        }

        public static JsonObjectBuilder DeepObjectDump(Type type, object instance, int maxDepth = 1)
        {
            List<object> gathered = new List<object>();
            return DeepObjectDump(type, instance, ref gathered, maxDepth);
        }

        public static JsonObjectBuilder DeepObjectDump(object instance, ref List<object> gathered, int maxDepth)
        {
            if (instance == null)
            {
                return null;
            }
            return DeepObjectDump(instance.GetType(), instance, ref gathered, maxDepth);
        }

        /// <summary>
        /// Collects the declared fields of each class up to, but not including, object, so private
        /// and static fields of base classes are included.
        /// </summary>
        private static void GetInheritedFieldList(Type type, ref List<FieldInfo> allFields)
        {
            allFields.AddRange(type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
            if (type.BaseType != null && type.BaseType != typeof(object))
            {
                GetInheritedFieldList(type.BaseType, ref allFields);
            }
        }

        /// <summary>
        /// Dumps the fields and then the properties of one object into JSON, together with its type
        /// name. A reference object already in gathered is written as DUPLICATE, which stops
        /// cycles; value types are always dumped. A field or property that throws on read is listed
        /// under a failure key instead of ending the dump. For IntPtr, a marker is added after the
        /// type name and nothing further is read.
        /// </summary>
        public static JsonObjectBuilder DeepObjectDump(Type type, object instance, ref List<object> gathered, int maxDepth)
        {
            if (gathered == null)
            {
                gathered = new List<object>();
            }
            JsonObjectBuilder result = JsonFactory.createObjectBuilder();
            JsonArrayBuilder failedFields = JsonFactory.createArrayBuilder();
            JsonArrayBuilder failedProperties = JsonFactory.createArrayBuilder();
            // Value types are never added to gathered, because equal boxed values would be
            // mistaken for duplicates.
            if (type.IsValueType || !gathered.Contains(instance))
            {
                if (!type.IsValueType)
                {
                    gathered.Add(instance);
                }
                result.add("___TYPE_NAME___", type.FullName);
                List<FieldInfo> allFields = new List<FieldInfo>();
                GetInheritedFieldList(type, ref allFields);
                if (type == typeof(IntPtr))
                {
                    result.add("IntPtr", true);
                    return result;
                }
                bool hadFailure = false;
                for (int i = 0; i < allFields.Count; i++)
                {
                    try
                    {
                        FieldInfo f = allFields[i];
                        object o = f.GetValue(instance);
                        if (o == null)
                        {
                            result.add(f.Name, "null");
                        }
                        else if (f.FieldType == typeof(string))
                        {
                            result.add(f.Name, o as string);
                        }
                        else if (f.FieldType == typeof(int))
                        {
                            result.add(f.Name, (int)o);
                        }
                        else if (f.FieldType == typeof(long))
                        {
                            result.add(f.Name, (long)o);
                        }
                        else if (f.FieldType == typeof(bool))
                        {
                            result.add(f.Name, (bool)o);
                        }
                        else if (f.FieldType.IsEnum)
                        {
                            result.add(f.Name, o.ToString());
                        }
                        else if (f.FieldType.GetInterface(typeof(IEnumerable).FullName) != null)
                        {
                            if (o == null)
                            {
                                result.add(f.Name, (string)null);
                            }
                            else
                            {
                                result.add(f.Name, DeepArrayDump(o as IEnumerable, ref gathered, maxDepth));
                            }
                        }
                        else if (f.FieldType.IsClass || f.FieldType.IsValueType)
                        {
                            if (o == null)
                            {
                                result.add(f.Name, (string)null);
                            }
                            else if (maxDepth > 0)
                            {
                                result.add(f.Name, DeepObjectDump(o, ref gathered, maxDepth - 1));
                            }
                            else
                            {
                                result.add(f.Name, Convert.ToString(o));
                            }
                        }
                        else
                        {
                            result.add(f.Name, "UnsupportedType:" + f.FieldType.FullName);
                        }
                        // Each value is added after it has been dumped, so a later field referring
                        // to the same object is reported as DUPLICATE.
                        gathered.Add(o);
                    }
                    catch
                    {
                        hadFailure = true;
                        failedFields.add(allFields[i].Name);
                    }
                }
                if (hadFailure)
                {
                    result.add("___FAILED_FIELDS___", failedFields);
                }
                // Properties are read from the given type only, unlike fields, which also include
                // those of every base class.
                PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                bool hadPropertyFailure = false;
                for (int i = 0; i < properties.Length; i++)
                {
                    try
                    {
                        var propInfo = properties[i];
                        object o = propInfo.GetValue(instance, null);
                        if (o == null)
                        {
                            result.add(propInfo.Name, "null");
                        }
                        else if (propInfo.PropertyType == typeof(string))
                        {
                            result.add(propInfo.Name, o as string);
                        }
                        else if (propInfo.PropertyType == typeof(int))
                        {
                            result.add(propInfo.Name, (int)o);
                        }
                        else if (propInfo.PropertyType == typeof(long))
                        {
                            result.add(propInfo.Name, (long)o);
                        }
                        else if (propInfo.PropertyType == typeof(bool))
                        {
                            result.add(propInfo.Name, (bool)o);
                        }
                        else if (propInfo.PropertyType.IsEnum)
                        {
                            result.add(propInfo.Name, o.ToString());
                        }
                        else if (propInfo.PropertyType.GetInterface(typeof(IEnumerable).FullName) != null)
                        {
                            if (o == null)
                            {
                                result.add(propInfo.Name, (string)null);
                            }
                            else
                            {
                                result.add(propInfo.Name, DeepArrayDump(o as IEnumerable, ref gathered, maxDepth));
                            }
                        }
                        else if (propInfo.PropertyType.IsClass || propInfo.PropertyType.IsValueType)
                        {
                            if (o == null)
                            {
                                result.add(propInfo.Name, (string)null);
                            }
                            else if (maxDepth > 0)
                            {
                                result.add(propInfo.Name, DeepObjectDump(o, ref gathered, maxDepth - 1));
                            }
                            else
                            {
                                result.add(propInfo.Name, Convert.ToString(o));
                            }
                        }
                        else
                        {
                            result.add(propInfo.Name, "UnsupportedType:" + propInfo.PropertyType.FullName);
                        }
                        // Property values join gathered as well, so the same object reached
                        // through a field and then a property is dumped once.
                        gathered.Add(o);
                    }
                    catch
                    {
                        hadPropertyFailure = true;
                        failedProperties.add(properties[i].Name);
                    }
                }
                if (hadPropertyFailure)
                {
                    result.add("___FAILED_PROPERTIES___", failedProperties);
                }
            }
            else
            {
                result.add("DUPLICATE", true);
            }
            return result;
        }
    }
}
