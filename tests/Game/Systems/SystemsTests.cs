using System.IO;
using Game;
using Game.Shared.QUANERO;
using javax.json;
using MoonSharp.Interpreter;
using SharpLua;
using UnityCommon;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Text localization of screens (job 30): the server's master text reaches the screens' labels
    /// and comes back from the save pack at the next start.
    /// </summary>
    [Collection("Engine")]
    public class SystemsLocalizationTests
    {
        private static SOLVEDEXServerMasterText ServerText(string json)
        {
            return new SOLVEDEXServerMasterText(1, JsonReader.createReader(json).readObject());
        }

        [Fact]
        public void ServerTextLocalizesScreensAndIsKeptForTheNextStart()
        {
            string folder = GameStart.Boot();
            GameServerState.Instance.setQUANERO(ServerText(
                "{\"timestamp\":7,\"en\":{\"DEFAULT_PLAYER_NAME\":\"Islander\",\"LABEL_RETRY\":\"Retry\"},\"de\":{\"DEFAULT_PLAYER_NAME\":\"Inselbewohner\"}}"));

            // The support screen (options, then support) shows the default name for a player without one.
            Production.Press("ContextButton_Options");
            GameStart.Frames(2);
            UIManager.Instance.TopMenu().GetComponent<OptionsMenuScript>().ShowSupport();
            GameStart.Frames(2);
            Assert.EndsWith(" Islander", UIManager.Instance.TopMenu().GetComponent<SupportMenuScript>().displayName.text);

            GameObject button = new GameObject("retry");
            Text text = button.AddComponent<Text>();
            text.text = "LABEL_RETRY";
            button.AddComponent<uguiSOLVEDEXLocalize>();
            GameStart.Frames(2);
            Assert.Equal("Retry", text.text);
            Assert.Null(button.GetComponent<uguiSOLVEDEXLocalize>());

            GameServerState.Instance.setSaveStateAsDirty();
            GameStart.Boot(folder);
            Assert.Equal("Islander", SOLVEDEXLocalization.Instance.getString("DEFAULT_PLAYER_NAME"));
            Assert.Equal("en", SOLVEDEXLocalization.Instance.CurrentLanguage);
        }

        /// <summary>
        /// A newer server text replaces the older one as a whole; a text it lacks comes back as its
        /// key.
        /// </summary>
        [Theory]
        [InlineData("LABEL_RETRY", "Again")]
        [InlineData("LABEL_OLD_ONLY", "LABEL_OLD_ONLY")]
        public void NewerServerTextReplacesTheOlder(string key, string shown)
        {
            GameStart.Boot();
            GameServerState.Instance.setQUANERO(ServerText("{\"timestamp\":1,\"en\":{\"LABEL_RETRY\":\"Retry\",\"LABEL_OLD_ONLY\":\"Old\"}}"));
            GameServerState.Instance.setQUANERO(ServerText("{\"timestamp\":2,\"en\":{\"LABEL_RETRY\":\"Again\"}}"));

            AlreadyLoggedInPopupScript popup = UIManager.Instance.PushMenu("menu_popup_already_logged", UIManager.Instance.frontPopupRoot).GetComponent<AlreadyLoggedInPopupScript>();
            popup.Init();
            Assert.Equal("Again", popup.retryLabel.text);
            Assert.Equal(shown, SOLVEDEXLocalization.Instance.getString(key));
        }
    }

    /// <summary>
    /// Lua script modules (job 35): the game's modules registered through SwigWrapper and used
    /// from a script on the running game.
    /// </summary>
    [Collection("Engine")]
    public class SystemsLuaTests
    {
        private static object Global(string name)
        {
            return LuaRuntime.GetLua().Script.Globals.Get(name).ToObject();
        }

        [Fact]
        public void ScriptsFindGameComponentsAndLoadTextures()
        {
            GameStart.Boot();
            sys.script.SwigWrapper.RegisterModule<lua_game>();
            sys.script.SwigWrapper.RegisterModule<unity>();
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 3, 0, 0, 0, 2, 8, 6, 0, 0, 0 };
            using (Stream s = VFS.OpenFile(GameServerState.packName + ":lua/icon.png", FileMode.Create))
            {
                s.Write(png, 0, png.Length);
            }

            LuaRuntime.SetVariable("manager", UIManager.Instance.gameObject);
            LuaRuntime.Run("found = lua_game.GetComponent(manager, 'UIManager') missing = lua_game.GetComponent(manager, 'NoSuchComponent') "
                + "icon = unity.TextureFromResources('" + GameServerState.packName + ":lua/icon.png')");

            Assert.Same(UIManager.Instance, Global("found"));
            Assert.Null(Global("missing"));
            Texture2D icon = (Texture2D)Global("icon");
            Assert.Equal(3, icon.width);
            Assert.Equal(2, icon.height);
        }
    }
}

namespace GameTests
{
    /// <summary>
    /// Accounts (job 34): the local anonymous login the auth plugin stand-in gives, the account
    /// info screen, logout from the options, and the plugin's cancel and error answers.
    /// </summary>
    [Collection("Engine")]
    public class SystemsAccountTests
    {
        /// <summary>
        /// A first start's login is new; the options' logout asks and waits for the server (the
        /// account info on the start screen: PlayerOnlineTests).
        /// </summary>
        [Fact]
        public void FirstStartLogsInAndOptionsLogOut()
        {
            GameStart.Boot(atStart: true);
            string userGameId = SOLVEDEXAuth.Instance.UserGameId;
            Assert.StartsWith("anon-", userGameId);
            Assert.Equal(userGameId, GameServerState.Instance.userGameID);

            Production.Press("ContextButton_Options");
            Social.Click(UIManager.Instance.TopMenu().GetComponent<OptionsMenuScript>(), "LogOut");
            Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");
            GameStart.Frames(3);
            // The server's answer finishes the logout (PlayerOnlineTests); offline none comes.
            Assert.StartsWith("menu_popup_logging_out", UIManager.Instance.TopMenu().name);
        }

        /// <summary>
        /// The plugin's account and bind screens close cancelled here; the login and the game stay.
        /// </summary>
        [Theory]
        [InlineData("ShowAuth")]
        [InlineData("BindAccount")]
        public void CancelledAccountScreensKeepTheLogin(string button)
        {
            GameStart.Boot();
            string userGameId = SOLVEDEXAuth.Instance.UserGameId;
            bool cancelled = false;
            SOLVEDEXAuth.Instance.Plugin.OnLoginCancelled += delegate { cancelled = true; };

            Production.Press("ContextButton_Options");
            Social.Click(UIManager.Instance.TopMenu().GetComponent<OptionsMenuScript>(), button);
            GameStart.Frames(5);

            Assert.True(cancelled);
            Assert.True(SOLVEDEXAuth.Instance.IsLoggedIn);
            Assert.Equal(userGameId, GameServerState.Instance.userGameID);
            Assert.NotNull(GameServerState.Instance.getActivePlayer());
        }
    }
}

namespace GameTests
{
    using System.Collections.Generic;
    using System.Linq;
    using Game.Shared;
    using Game.Shared.Command;

    /// <summary>
    /// Ads (job 33): the ad stand-in answers "no ad", so the speedup popup offers no video; the
    /// ad speedup the game runs after a finished ad spends an ad token and shortens the craft.
    /// </summary>
    [Collection("Engine")]
    public class SystemsAdTests
    {
        private static WorldEntity Placed(int staticId)
        {
            Island island = GameServerState.Instance.getActivePlayer().getIslandByID(1);
            return island.getInstanceItems().First(e => e.getStaticData().getDatabaseID() == staticId);
        }

        private static void Craft(WorldEntity workshop, int recipeId)
        {
            GameCraftQueueAdd add = GameServerState.Instance.craftQueueAdd(workshop, GameServerState.Instance.getStaticData().recipe(recipeId));
            GameServerState.Instance.applyOffer(add, GameServerState.Instance.findBestOffer(add, false));
            Assert.Equal(ServerCommand.ValidationCode.NONE, GameServerState.Instance.commandValidate(add));
            GameServerState.Instance.commandExecute(add);
            GameStart.Frames(3);
        }

        [Fact]
        public void NoAdMeansNoVideoButtonAndAFinishedAdSpeedsUpTheCraft()
        {
            GameStart.Boot();
            WorldEntity workshop = Placed(303);
            Craft(workshop, 500);
            CraftingProgress progress;
            Assert.True(GameServerState.Instance.craftingProgress(workshop, out progress));
            ServerTime end = progress.currentStart;
            end.addSeconds(progress.currentRequired);

            SpeedupConfirmationScript popup = UIManager.Instance.PushMenu("menu_popup_speedup", UIManager.Instance.frontPopupRoot).GetComponent<SpeedupConfirmationScript>();
            popup.Init(workshop, "speed up?", end, "speedup");
            Assert.False(ads.UnityAdManager.HasPlacement("speedup"));
            Assert.False(popup.watchVideoBtn.GetComponent<BoxCollider>().enabled);

            long tokens = GameServerState.Instance.getPlayerInventory().count(GameServerStateBase.AdCoinID());
            GameStructureSpeedupAd adSpeedup = GameServerState.Instance.structureSpeedupAd(workshop);
            GameServerState.Instance.applyOffer(adSpeedup, GameServerState.Instance.findBestOffer(adSpeedup));
            Assert.True(GameServerState.Instance.isValidCommand(adSpeedup));
            GameServerState.Instance.commandExecute(adSpeedup);
            GameStart.Frames(3);

            Assert.Equal(tokens - 1, GameServerState.Instance.getPlayerInventory().count(GameServerStateBase.AdCoinID()));
            Structure crafter = (Structure)GameServerState.Instance.findItemInstance(workshop.getInstanceId());
            Assert.True(0 >= crafter.craftingQueue.remainingTimeForNextItem(crafter.craftingQueue.getStartTime().elapsedTime(GameServerState.Instance.getTime())));
        }

        /// <summary>
        /// The ad speedup needs work in progress: an idle workshop and an obstacle have none.
        /// </summary>
        [Theory]
        [InlineData(303)]
        [InlineData(320)]
        public void AdSpeedupNeedsWorkInProgress(int staticId)
        {
            GameStart.Boot();
            GameStructureSpeedupAd adSpeedup = GameServerState.Instance.structureSpeedupAd(Placed(staticId));
            Assert.Equal(ServerCommand.ValidationCode.NO_ITEMS_FOUND, GameServerState.Instance.commandValidate(adSpeedup));
        }
    }
}

namespace GameTests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using UnityCommon.Midi;

    /// <summary>
    /// Island music (job 31): the island load gives the MidiManager its song; a singing object
    /// takes its own copy of a track and follows the animation track while the song plays.
    /// </summary>
    [Collection("Engine")]
    public class SystemsMusicTests
    {
        private static byte[] Chunk(string id, params byte[] data)
        {
            List<byte> chunk = new List<byte>(Encoding.ASCII.GetBytes(id));
            chunk.AddRange(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
            chunk.AddRange(data);
            return chunk.ToArray();
        }

        /// <summary>
        /// 96 ticks per quarter at 120 BPM; track "lead" holds one quarter note 60.
        /// </summary>
        private static TextAsset Song()
        {
            byte[] tempo = Chunk("MTrk", 0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20, 0x00, 0xFF, 0x2F, 0x00);
            byte[] lead = Chunk("MTrk", 0x00, 0xFF, 0x03, 0x04, (byte)'l', (byte)'e', (byte)'a', (byte)'d',
                0x00, 0x90, 0x3C, 0x64, 0x60, 0x3C, 0x00, 0x60, 0xFF, 0x2F, 0x00);
            return new TextAsset(Chunk("MThd", 0x00, 0x01, 0x00, 0x02, 0x00, 0x60).Concat(tempo).Concat(lead).ToArray()) { name = "song" };
        }

        [Fact]
        public void IslandSongPlaysAndSingersFollowTheirTracks()
        {
            GameStart.Boot();
            MidiManager manager = MidiManager.Instance;
            Assert.True(manager.IsLoaded);

            MidiTrackInstance singer = new GameObject("singer").AddComponent<MidiTrackInstance>();
            singer.NoteConfig = new MidiTrackNoteConfig { TrackName = "lead" };
            singer.AnimConfig = new MidiTrackAnimConfig { TrackName = "lead" };
            singer.Init();
            manager.Load(Song(), -0.1f, false);
            int tracks = manager.Midi.tracks();
            Assert.Equal(3, tracks);
            Assert.NotNull(singer.track);
            Assert.Null(singer.animtrack.currentEvent());

            // The song's clock is the audio clock, so frames run until the first note is due.
            manager.Play();
            Assert.True(Engine.RunUntil(() => singer.animtrack.currentEvent() != null, 20000));
            Assert.Equal(60, singer.animtrack.currentEvent().param1);

            manager.Unload();
            Assert.False(manager.IsLoaded);
            Assert.Null(singer.track);
        }
    }
}
