using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Game;
using Game.Shared;
using Game.Shared.Command;
using javax.json;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// The game online against the game server stand-in (stubs/GameServer), run as its own process
    /// on a free loopback port with its accounts in a new folder; the run folder plays online by
    /// the host's option (MainGameHost.PlayOnline), and goes back offline at the end.
    /// </summary>
    [Collection("Engine")]
    public class OnlineTests
    {
        const int Core = 1;
        const int FlowerBed = 400;
        const int Hotel = 305;

        static GameServerState Server
        {
            get { return GameServerState.Instance; }
        }

        [Fact]
        public void OnlineStart_MakesThePlayerOnTheServer_WhichKeepsAStoreBuyForTheNextStart()
        {
            using (StandIn server = new StandIn())
            {
                string run = BootOnline(server);
                GameStart.Frames(2 * Engine.FramesPerSecond);
                HUDScript hud = UIManager.Instance.hud;
                // 5,000 coins less the tutorial's Mossback (300) and with its quest's 100.
                Assert.Equal("4,800 50 1", hud.coinsLabel.text + " " + hud.diamondLabel.text + " " + hud.levelLabel.text);
                Assert.Equal(server.State().getJsonObject(PlayerStateBase.PLAYER_INFO_KEY).getString(PlayerInfoBase.USER_ID_KEY), Server.getActivePlayer().getUserId());
                Assert.NotEqual(string.Empty, Server.getActivePlayer().getFriendCode());

                // The store's decoration tab, the Flower Bed's entry and its buy, dragged to a corner
                // and placed there by the context bar's confirm (as IslandTests' store buy does).
                Assert.True(Engine.RunUntil(() => MainGameHost.IslandLoaded, 600), "the island's entities did not load");
                Grid grid = UnityEngine.Object.FindObjectOfType<Grid>();
                Production.Press("ContextButton_Shop");
                GameStart.Frames(3);
                BladeMenuScript store = UIManager.Instance.TopMenu().GetComponent<BladeMenuScript>();
                store.decorationTab.gameObject.SendMessage("OnClick");
                GameStart.Frames(3);
                store.table.GetComponentsInChildren<BladeEntryGameEntity>()
                    .Single(e => e.EntityStatic.getDatabaseID() == FlowerBed).objectSprite.SendMessage("OnClick");
                store.bladeInfoScreen.buyButton.SendMessage("OnClick");
                GameStart.Frames(3);
                Production.DragMovingTo(grid, 0, 0);
                Production.Press("ContextButton_Confirm");
                GameStart.Frames(3);
                Assert.Equal(FlowerBed, Server.getActivePlayer().findGridItem(Core, 0, 0, 0).getEntityDatabaseID());

                // The next start sends the queue the buy is in; the server's state holds it.
                GameStart.Boot(run);
                Assert.True(RunUntil(() => server.Holds(Core, FlowerBed, 0, 0), 5), "the server's state does not hold the buy");
                Assert.Equal(FlowerBed, Server.getActivePlayer().findGridItem(Core, 0, 0, 0).getEntityDatabaseID());
                Assert.Equal(4750, Server.getActivePlayer().getInventory().count(GameServerStateBase.CoinsID()));
            }
        }

        /// <summary>
        /// The same account signs in on another device, which opens a new session: the queue this
        /// client sends in its old one is rejected (102), and the client takes the server's state.
        /// A buy made then and saved by the game's quit is the server's after the next start: the
        /// state the server sent names its session and last queue, which the login reports.
        /// </summary>
        [Fact]
        public void QueueOutOfSequence_IsRejected_AndTheClientResyncsToTheServersState()
        {
            using (StandIn server = new StandIn())
            {
                string run = BootOnline(server);
                server.Login(SOLVEDEXAuth.Instance.Token);

                LevelUpByBuyingAHotelAndAWhirlpool();
                Assert.NotNull(Server.getActivePlayer().findGridItem(Core, 0, 2, 16));

                Assert.True(RunUntil(() => Server.getActivePlayer().findGridItem(Core, 0, 2, 16) == null, 5), "the client kept its rejected buys");
                Assert.Equal(1, Server.getActivePlayer().getLevel());
                Assert.Equal(new PlayerState(Server.getClientVersion(), server.State()).getInventory().count(GameServerStateBase.CoinsID()),
                    Server.getActivePlayer().getInventory().count(GameServerStateBase.CoinsID()));
                Assert.False(server.Holds(Core, Hotel, 2, 16));

                Buy(FlowerBed, 0, 0);
                GameStart.Boot(run);
                Assert.True(RunUntil(() => server.Holds(Core, FlowerBed, 0, 0), 5), "the server does not hold the buy");
            }
        }

        /// <summary>
        /// The send fails while the server is down: the client keeps the queue and sends it again
        /// after its retry delay, once the server answers again.
        /// </summary>
        [Fact]
        public void ServerUnreachable_TheQueueIsKeptAndSentAgainWhenItAnswers()
        {
            using (StandIn server = new StandIn())
            {
                BootOnline(server);
                server.Stop();
                LevelUpByBuyingAHotelAndAWhirlpool();
                GameStart.Frames(30);
                Assert.Equal(2, Server.getActivePlayer().getLevel());
                Assert.True(Server.outstandingCommands() >= 2, "the client dropped its unsent buys");
                Assert.Equal(5, Server.ConnectionStatus.timeToWait());

                server.Start();
                Assert.True(RunUntil(() => Server.ConnectionStatus.retryCount < 0, 15), "the queue was not sent again");
                Assert.True(server.Holds(Core, Hotel, 2, 16));
                Assert.Equal(2, Server.getActivePlayer().getLevel());
            }
        }

        /// <summary>
        /// The game quits after the server took its queue but before the answer came, with a buy
        /// made after it not sent yet; the game's quit saves both. At the next start the server
        /// keeps its state (it holds the client's saved state and the queue the client says it
        /// sent), the client sends that queue again (answered, not applied twice) and then the buy.
        /// </summary>
        [Fact]
        public void QuitBeforeTheAnswer_TheNextStartSendsBothQueues_AndTheServerHoldsTheLaterBuy()
        {
            using (StandIn server = new StandIn())
            {
                string run = BootOnline(server);
                Assert.True(RunUntil(() => MainGameHost.IslandLoaded && !Server.overrideCommandQueueBusy() && Server.outstandingCommands() == 0, 10), "the start's queues were not sent");
                LevelUpByBuyingAHotelAndAWhirlpool();
                Assert.True(Engine.RunUntil(() => Server.overrideCommandQueueBusy(), 30), "the level-up did not send the queue");
                Assert.True(SpinWait.SpinUntil(() => server.Holds(Core, Hotel, 2, 16), 5000), "the server did not take the queue");
                Buy(FlowerBed, 0, 0);

                GameStart.Boot(run);
                Assert.True(RunUntil(() => server.Holds(Core, FlowerBed, 0, 0), 5), "the server does not hold the buy");
                Assert.True(server.Holds(Core, Hotel, 2, 16));
                Assert.Equal(FlowerBed, Server.getActivePlayer().findGridItem(Core, 0, 0, 0).getEntityDatabaseID());
                Assert.Equal(2, Server.getActivePlayer().getLevel());
                Assert.Equal(new PlayerState(Server.getClientVersion(), server.State()).getInventory().count(GameServerStateBase.CoinsID()),
                    Server.getActivePlayer().getInventory().count(GameServerStateBase.CoinsID()));
            }
        }

        internal static string BootOnline(StandIn server)
        {
            // A new install, whose new login makes a new player on the server.
            string run = GameStart.Boot(atStart: true);
            MainGameHost.PlayOnline(server.Port);
            GameStart.Boot(run);
            Assert.False(GameServerState.disableServer);
            Assert.True(RunUntil(() => SocialOnlineTests.Stored(server).getInfo().getTutorialComplete(), 10), "the server does not hold the tutorial's completion");
            return run;
        }

        /// <summary>
        /// A Hotel and a Whirlpool give 110 of the 100 XP level 1 needs; the level-up sends the
        /// queue at once.
        /// </summary>
        static void LevelUpByBuyingAHotelAndAWhirlpool()
        {
            Buy(Hotel, 2, 16);
            Buy(309, 16, 16);
        }

        static void Buy(int databaseId, int x, int y)
        {
            GameEntityBuy cmd = Server.entityBuy_v2(databaseId, Core, 0, x, y, false);
            Server.applyOffer(cmd, Server.findBestOffer(cmd, false));
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(cmd));
            Server.specialExecute_v2(cmd);
        }

        /// <summary>
        /// Runs frames until cond holds or the seconds pass: the client's retries and the server's
        /// answers take real time.
        /// </summary>
        internal static bool RunUntil(Func<bool> cond, int seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            return Engine.RunUntil(() => cond() || clock.Elapsed.TotalSeconds > seconds, int.MaxValue) && cond();
        }

        /// <summary>
        /// The stand-in's process, on a free loopback port, with its accounts in a new folder.
        /// </summary>
        internal sealed class StandIn : IDisposable
        {
            public readonly int Port;
            internal readonly string accounts = Path.Combine(Path.GetTempPath(), "game-server-test-" + Guid.NewGuid().ToString("N"));
            Process process;

            public StandIn()
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Start();
            }

            /// <summary>
            /// Starts the process and waits until it listens (it says so).
            /// </summary>
            public void Start()
            {
                ProcessStartInfo start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
                start.ArgumentList.Add(Port.ToString());
                start.ArgumentList.Add(accounts);
                ManualResetEventSlim listening = new ManualResetEventSlim();
                process = new Process { StartInfo = start };
                process.OutputDataReceived += (sender, line) =>
                {
                    if (line.Data != null && line.Data.StartsWith("game server stand-in on"))
                    {
                        listening.Set();
                    }
                };
                process.Start();
                process.BeginOutputReadLine();
                Assert.True(listening.Wait(TimeSpan.FromSeconds(20)), "the game server stand-in did not start");
            }

            public void Stop()
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
                process.WaitForExit();
            }

            /// <summary>
            /// The state of the one account the server holds.
            /// </summary>
            public JsonObject State()
            {
                string file = Directory.GetFiles(accounts, "*.json").Single();
                return JsonReader.createReader(File.ReadAllText(file)).readObject().getJsonObject("state");
            }

            public bool Holds(int island, int databaseId, int x, int y)
            {
                WorldEntity entity = new PlayerState(Server.getClientVersion(), State()).findGridItem(island, 0, x, y);
                return entity != null && entity.getEntityDatabaseID() == databaseId;
            }

            /// <summary>
            /// Signs in to the token's account as another device of the player's would.
            /// </summary>
            public void Login(string token)
            {
                AuthRequest request = new AuthRequest(10, null, null, Server.getClientVersion(), Server.getStaticDataVersion(), "en");
                using (HttpClient client = new HttpClient())
                using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + Port + "/msm2auth"))
                {
                    message.Headers.Add("Bearer", token);
                    message.Content = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>(GameServerStateBase.REQUEST_DATA_KEY, request.toJson().toString()) });
                    Assert.Equal(HttpStatusCode.OK, client.Send(message).StatusCode);
                }
            }

            public void Dispose()
            {
                Stop();
                Directory.Delete(accounts, true);
            }
        }
    }
}
