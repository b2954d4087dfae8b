using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Game;
using Game.Shared;
using javax.json;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Admin and cheat tools (job 32): the load-preset popup asks the auth server for a preset.
    /// </summary>
    [Collection("Engine")]
    public class AdminTests
    {
        [Fact]
        public void LoadPresetPopupPostsTheAdminPresetRequestToTheAuthServer()
        {
            // server.txt points the game's server (and with it the auth address) at this machine.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Task<string[]> received = Task.Run(() =>
            {
                HttpListenerContext context = server.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string path = context.Request.Url.AbsolutePath;
                context.Response.StatusCode = 200;
                context.Response.Close();
                return new[] { path, body };
            });
            string run = GameStart.Boot();
            string serverFile = Path.Combine(Application.streamingAssetsPath, "server.txt");
            File.WriteAllText(serverFile, "server=http://127.0.0.1:" + port + "/\n");
            try
            {
                GameStart.Boot(run);
                // The options' cheat root, and its button's push of the preset popup (ContextbarFunctions.PushMenu).
                new ContextbarFunctions().ShowOptions();
                OptionsMenuScript options = UIManager.Instance.TopMenu().GetComponent<OptionsMenuScript>();
                options.ShowCheats();
                Assert.True(options.cheatRoot.activeSelf);
                new ContextbarFunctions().PushMenu("menu_load_preset");
                LoadPresetPopup popup = UIManager.Instance.TopMenu().GetComponent<LoadPresetPopup>();
                popup.presetNameInput.value = "starter_island";
                popup.LoadPreset();

                Assert.True(Engine.RunUntil(() => received.IsCompleted, 500), "the auth server got no request");
                Assert.Equal("/msm2auth", received.Result[0]);
                string[] fields = received.Result[1].Split('&');
                Assert.Contains("preset=starter_island", fields);
                string data = WebUtility.UrlDecode(System.Array.Find(fields, f => f.StartsWith(GameServerStateBase.REQUEST_DATA_KEY + "=")).Substring(GameServerStateBase.REQUEST_DATA_KEY.Length + 1));
                AuthRequest request = new AuthRequest(JsonReader.createReader(data).readObject());
                // GameServerState sends its ADMIN_LOAD_PRESET code (7) for this request.
                Assert.Equal(7, request.requestId);
                Assert.Equal(Server.getActiveUserId(), request.userId);
            }
            finally
            {
                server.Stop();
                // Back to the default server for the tests that follow.
                File.WriteAllText(serverFile, "server=\n");
                GameStart.Boot(run);
            }
        }

        static GameServerState Server
        {
            get { return GameServerState.Instance; }
        }
    }
}
