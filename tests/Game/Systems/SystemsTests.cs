using System.IO;
using System.Linq;
using Game;
using Game.Shared.QUANERO;
using javax.json;
using MoonSharp.Interpreter;
using SharpLua;
using UnityCommon;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Text localization of screens: the shipped English text reaches the screens' labels,
    /// the server's master text wins over it and comes back from the save pack at the next start.
    /// </summary>
    [Collection("Engine")]
    public class SystemsLocalizationTests
    {
        private static SOLVEDEXServerMasterText ServerText(string json)
        {
            return new SOLVEDEXServerMasterText(1, JsonReader.createReader(json).readObject());
        }

        /// <summary>
        /// The sell popup's text for the island's workshop, from its context bar's sell; cancelled.
        /// </summary>
        private static string SellWorkshopText()
        {
            Production.Tap<UIGameEntity>(Object.FindObjectOfType<Grid>().IslandEntityMap.Values.Single(e => e.EntityStatic.getDatabaseID() == 303));
            Production.Press("ContextButton_Sell");
            ConfirmationScript popup = UIManager.Instance.TopMenu().GetComponent<ConfirmationScript>();
            string text = popup.confirmationText_.text;
            Social.Click(popup, "Cancel");
            GameStart.Frames(2);
            return text;
        }

        [Fact]
        public void ServerTextLocalizesScreensAndIsKeptForTheNextStart()
        {
            // Offline, the shipped English text shows: the context bar's labels and the popups' texts.
            string folder = GameStart.Boot();
            Assert.Equal("en", SOLVEDEXLocalization.Instance.CurrentLanguage);
            Assert.Equal("OPTIONS", UIManager.Instance.hud.contextbar_.GetButtonObject("ContextButton_Options").GetComponent<ContextBarButtonScript>().label.text);
            Assert.StartsWith("Sell Workshop for ", SellWorkshopText());

            // The server's text wins over the shipped one and is kept for the next start.
            GameServerState.Instance.setQUANERO(ServerText(
                "{\"timestamp\":7,\"en\":{\"CONFIRMATION_SELL_MSG\":\"Part with the {MONSTER_NAME}?\"},\"de\":{\"CONFIRMATION_SELL_MSG\":\"{MONSTER_NAME} verkaufen?\"}}"));
            Assert.Equal("Part with the Workshop?", SellWorkshopText());

            GameServerState.Instance.setSaveStateAsDirty();
            GameStart.Boot(folder);
            Assert.Equal("Part with the Workshop?", SellWorkshopText());
            Assert.Equal("en", SOLVEDEXLocalization.Instance.CurrentLanguage);
        }

        /// <summary>
        /// A newer server text replaces the older one as a whole; a text it lacks comes back as the
        /// shipped one.
        /// </summary>
        [Theory]
        [InlineData("{\"CONFIRMATION_SELL_MSG\":\"Let the {MONSTER_NAME} go?\"}", "Let the Workshop go?")]
        [InlineData("{\"LABEL_RETRY\":\"Again\"}", "Sell Workshop for ")]
        public void NewerServerTextReplacesTheOlder(string newer, string shown)
        {
            GameStart.Boot();
            GameServerState.Instance.setQUANERO(ServerText("{\"timestamp\":1,\"en\":{\"CONFIRMATION_SELL_MSG\":\"Old {MONSTER_NAME}?\"}}"));
            GameServerState.Instance.setQUANERO(ServerText("{\"timestamp\":2,\"en\":" + newer + "}"));

            Assert.StartsWith(shown, SellWorkshopText());
        }
    }

    /// <summary>
    /// Lua script modules: the game's modules registered through SwigWrapper and used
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
    /// Accounts: the local anonymous login the auth plugin stand-in gives, logout from the
    /// options, and the plugin's cancel answers to the options' account and bind buttons.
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
    /// Ads: the workshop's speed-up popup offers the ad stand-in's speed-up video; a
    /// watched ad spends an ad token and cuts the craft.
    /// </summary>
    [Collection("Engine")]
    public class SystemsAdTests
    {
        private static WorldEntity Placed(int staticId)
        {
            Island island = GameServerState.Instance.getActivePlayer().getIslandByID(1);
            return island.getInstanceItems().First(e => e.getStaticData().getDatabaseID() == staticId);
        }

        /// <summary>
        /// A tap on the workshop, the Plank recipe dragged onto its queue, the menu's speed-up, and
        /// the popup's watch-video: the ad is shown and dismissed, and the Plank is done.
        /// </summary>
        [Fact]
        public void AWatchedAdSpeedsUpTheCraft()
        {
            Production.Boot();
            UIGameEntity workshop = Production.OnGrid(Production.Workshop);
            MenuConstructorScript menu = Production.Tap<MenuConstructorScript>(workshop);
            QueueSlotScript slot = menu.queueScript.grid.GetComponentsInChildren<QueueSlotScript>(true)[0];
            Production.DragOnto(menu.recipeList.grid.GetComponentsInChildren<BladeEntryRecipe>().Single(r => r.RecipeStatic.getDatabaseID() == 500).DraggableUIElement, slot.gameObject);
            Social.Click(menu, "SpeedUp");
            GameStart.Frames(2);
            SpeedupConfirmationScript popup = UIManager.Instance.TopMenu().GetComponent<SpeedupConfirmationScript>();
            Assert.True(popup.watchVideoBtn.GetComponent<BoxCollider>().enabled);

            long tokens = GameServerState.Instance.getPlayerInventory().count(GameServerStateBase.AdCoinID());
            Social.Click(popup, "WatchVideo");
            GameStart.Frames(3);

            Assert.Equal(tokens - 1, GameServerState.Instance.getPlayerInventory().count(GameServerStateBase.AdCoinID()));
            Structure crafter = (Structure)workshop.InstanceItem;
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
    using UnityCommon.Anim2D;
    using UnityCommon.Midi;

    /// <summary>
    /// Island music: the island load gives the MidiManager the island's shipped song; each
    /// monster plays its own copy of its track and its animation follows the track's notes.
    /// </summary>
    [Collection("Engine")]
    public class SystemsMusicTests
    {
        [Fact]
        public void IslandSongPlaysAndSingersFollowTheirTracks()
        {
            GameStart.Boot();
            UIMonster mossback = Object.FindObjectOfType<UIMonster>();
            MidiTrackInstance singer = mossback.DisplayGO.GetComponent<MidiTrackInstance>();
            AnimRenderer2D renderer = mossback.GetAnimRenderer();
            Assert.True(Engine.RunUntil(() => singer.track != null, 600), "the Mossback takes no track of the song");
            Assert.Equal("mossback", singer.track.name());

            // The song's clock is the audio clock: frames run until the singer's notes have changed,
            // one of them heard, and its animation has gone from idle to singing.
            HashSet<int> notes = new HashSet<int>();
            HashSet<string> anims = new HashSet<string>();
            HashSet<float> times = new HashSet<float>();
            bool heard = false;
            Assert.True(Engine.RunUntil(delegate
            {
                MidiEvent note = singer.track.currentEvent();
                if (note != null && note.type == 9)
                    notes.Add(note.param1);
                heard |= singer.track.note_.Exists(n => n.handle.isPlaying && n.handle.volume > 0);
                anims.Add(renderer.AnimData.name);
                times.Add(renderer.CurrentTime);
                return notes.Count >= 2 && heard && anims.Contains("monster_idle") && anims.Contains("monster_sing");
            }, 1000000), "the Mossback does not sing its track");
            Assert.True(times.Count > 10);

            // Muted from its context bar, it stays silent.
            Production.Tap<UIMonster>(mossback);
            Production.Press("ContextButton_Mute");
            Assert.False(Engine.RunUntil(() => singer.track.note_.Exists(n => n.handle.isPlaying && n.handle.volume > 0), 300));
        }
    }
}
