using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon;
using UnityEngine;
using UnityIAP;
using Options;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// The player's own jobs: purchases and offers, identity, options, support, tutorials, levels,
    /// bulletin news and referral codes.
    /// </summary>
    [Collection("Engine")]
    public class PlayerTests
    {
        static GameServerState Server
        {
            get { return GameServerState.Instance; }
        }

        static long Count(int id)
        {
            return Server.getPlayerInventory().count(id);
        }

        static string TopNotification()
        {
            GameObject top = UIManager.Instance.TopMenu();
            NotificationScript notification = top == null ? null : top.GetComponent<NotificationScript>();
            return notification == null ? null : notification.notificationText_.text;
        }

        // ---- 22 purchases, offers and coupons ----

        [Fact]
        public void Purchase_UnpaidStoreGrantsNothing()
        {
            GameStart.Boot();
            long diamonds = Count(GameServerStateBase.DiamondsID());

            // The HUD's coin and diamond taps open the currency store, which offers no purchase
            // rows offline (they are listed only with the server enabled).
            Social.Click(UIManager.Instance.hud, "CoinPurchaseButton");
            Assert.Equal(0, UIManager.Instance.TopMenu().GetComponent<IAPMenuScript>().grid.transform.childCount);
            Social.Click(UIManager.Instance.hud, "DiamondPurchaseButton");
            GameStart.Frames(3);
            IAPMenuScript menu = UIManager.Instance.TopMenu().GetComponent<IAPMenuScript>();
            Assert.Equal("menu_currency", UIManager.Instance.TopMenu().name.Replace("(Clone)", ""));
            Assert.Equal(0, menu.grid.transform.childCount);
            Social.Click(menu, "Close");
            GameStart.Frames(3);

            // A diamond pack of the store's product list: a receipt nobody paid for is only sent
            // for verification; nothing is granted offline.
            PurchasableItem pack = IAPHandler.Instance.getItems(GameServerStateBase.DiamondsID()).Single(p => p.Id == "diamonds_small");
            ClientGameMakePurchase purchase = new ClientGameMakePurchase(Server.getTime(), Server.getPlayerUserID(), pack);
            Server.applyOffer(purchase, Server.findStrongestOffer(purchase, Offer.CouponType.STORE_CASH));
            Assert.Equal(100, Server.commandReward(purchase)[0].getCount());
            GameVerifyPurchase verify = Server.verifyPurchase("{\"fake\":true}", purchase, "android");
            Server.applyOffer(verify, Server.findBestOffer(verify));
            Assert.True(Server.isValidCommand(verify, true));
            Server.commandExecute(verify);
            GameStart.Frames(10);
            Assert.Equal(diamonds, Count(GameServerStateBase.DiamondsID()));
        }

        [Fact]
        public void Coupons_UnknownCouponFallsBackToTheDefaultOffer()
        {
            GameStart.Boot();
            int defaultOffer = Server.getStaticData().getPlayerStaticState().getDefaultOfferId();
            Assert.Equal(539, defaultOffer);
            // The catalogue's Spring Sale (540) is not among the player's coupons offline.
            Assert.Equal(defaultOffer, Server.getCoupon(540).getDatabaseID());
        }

        // ---- 23 player identity ----

        /// <summary>
        /// The friends menu's own profile (ContextbarFunctions.ShowFriends, then its profile button,
        /// ShowMyProfile): the detail widget, whose inputs submit the name and message.
        /// </summary>
        static FriendDetailWidget MyProfile()
        {
            Production.Press("ContextButton_Friends");
            Production.Press("ContextButton_MyProfile");
            return UIManager.Instance.TopMenu().GetComponentInChildren<FriendDetailWidget>();
        }

        [Fact]
        public void Identity_NameAndMessageChangeAndAreKept()
        {
            string run = GameStart.Boot();

            FriendDetailWidget widget = MyProfile();
            widget.playerNameInput.value = "Mossy";
            widget.playerNameInput.Submit();
            widget.playerMessageInput.value = "Welcome to my island";
            widget.playerMessageInput.Submit();
            GameStart.Frames(5);

            Assert.Equal("Mossy", Server.getDisplayName());
            Assert.Equal("Welcome to my island", Server.getDisplayMessage());

            Server.checkSaveStateDirty();
            GameStart.Boot(run);
            Assert.Equal("Mossy", Server.getDisplayName());
        }

        /// <summary>
        /// The scene's word filter (its words file ships with the data) refuses bad words; an empty
        /// name is refused; the name input keeps no more than the longest name allowed.
        /// </summary>
        [Theory]
        [InlineData("darn it", null)]
        [InlineData("", null)]
        [InlineData("ThisNameIsTooLong", "ThisNameIsTooLo")]
        public void Identity_BadEmptyOrLongNameIsRefusedOrCut(string name, string shown)
        {
            GameStart.Boot();
            string before = Server.getDisplayName();

            FriendDetailWidget widget = MyProfile();
            widget.playerNameInput.value = name;
            widget.playerNameInput.Submit();
            GameStart.Frames(5);

            Assert.Equal(shown ?? before, Server.getDisplayName());
            Assert.Equal(name.StartsWith("darn") ? SOLVEDEXLocalization.Instance.getString("ERROR_BAD_WORD") : null, TopNotification());
        }

        /// <summary>
        /// The own profile's picture opens the portrait picker, which lists the default portrait
        /// and the ones the player owns; a tap on one and the confirm make it the player's image.
        /// </summary>
        [Fact]
        public void Identity_PortraitPickerListsOwnedPortraitsAndConfirmChangesIt()
        {
            GameStart.Boot();
            Server.getActivePlayer().addItem(PlayerStateBase.InventoryType.Default, 801, 1);

            MyProfile().playerImage.SendMessage("OnClick");
            GameStart.Frames(3);
            PortraitSelectMenu picker = UIManager.Instance.TopMenu().GetComponent<PortraitSelectMenu>();
            PortraitEntry[] entries = picker.grid.GetComponentsInChildren<PortraitEntry>();
            Assert.Equal(new[] { 800, 801 }, entries.Select(e => e.portraitStatic.getDatabaseID()));

            entries[1].SendMessage("OnClick");
            Social.Click(picker, "Confirm");
            GameStart.Frames(5);

            Assert.Equal("db:801", Server.getDisplayImage());
            Assert.IsType<FriendsMenuScript>(UIManager.Instance.TopMenu().GetComponent<FriendsMenuScript>());
        }

        // ---- 24 options ----

        /// <summary>
        /// The context bar's options button (ContextbarFunctions.ShowOptions).
        /// </summary>
        static OptionsMenuScript OpenOptions()
        {
            Production.Press("ContextButton_Options");
            GameStart.Frames(2);
            return UIManager.Instance.TopMenu().GetComponent<OptionsMenuScript>();
        }

        internal static string Text(string key)
        {
            return UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(key);
        }

        /// <summary>
        /// What the game writes to the console (an opened address) while a tap runs.
        /// </summary>
        internal static string Opened(System.Action tap)
        {
            StringWriter output = new StringWriter();
            TextWriter before = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                tap();
            }
            finally
            {
                System.Console.SetOut(before);
            }
            return output.ToString();
        }

        [Fact]
        public void Options_MuteAndNotificationPrefsAreKeptAcrossStarts()
        {
            string run = GameStart.Boot();

            OptionsMenuScript options = OpenOptions();
            options.muteAmbienceWidget.toggle.value = true;

            Social.Click(options, "NotificationPrefs");
            GameStart.Frames(2);
            NotificationPrefsMenuScript prefs = UIManager.Instance.TopMenu().GetComponent<NotificationPrefsMenuScript>();
            Assert.Equal(PlayerOptions.NotificationPreferences.GetKeys().Length, prefs.grid.transform.childCount);
            NotificationPrefToggle mail = prefs.grid.transform.GetChild(2).GetComponent<NotificationPrefToggle>();
            mail.toggleWidget.value = false;
            GameStart.Frames(5);

            Assert.True(Server.getPlayerOptions().MuteAmbience);
            Assert.False(Server.getPlayerOptions().GetNotificationPreferences().GetPref("MAIL"));

            GameStart.Boot(run);
            Assert.True(Server.getPlayerOptions().MuteAmbience);
            Assert.False(Server.getPlayerOptions().GetNotificationPreferences().GetPref("MAIL"));
            Assert.True(Server.getPlayerOptions().GetNotificationPreferences().GetPref("CRAFTING"));
        }

        /// <summary>
        /// The options' FOV screen opens once the options close; its slider moves the camera's
        /// view, and the context bar's cancel takes the view back and saves the one it started with.
        /// </summary>
        [Fact]
        public void Options_FovSliderMovesTheViewAndCancelKeepsTheOldOne()
        {
            GameStart.Boot();
            Camera camera = Camera.main;
            float before = camera.fieldOfView;
            Social.Click(OpenOptions(), "AdjustFOV");
            Assert.True(Engine.RunUntil(() => UIManager.Instance.FindActiveMenuOfType<AdjustFOVMenuScript>() != null, 60), "no FOV screen");
            AdjustFOVMenuScript fov = UIManager.Instance.FindActiveMenuOfType<AdjustFOVMenuScript>();
            GameStart.Frames(30);

            fov.slider.value = 0f;
            Assert.Equal(camera.GetComponent<CameraScroller>().maxFov, camera.fieldOfView);
            Assert.EndsWith(": " + (int)camera.fieldOfView, fov.fovLabel.text);

            Production.Press("button_fov_cancel");
            GameStart.Frames(90);

            Assert.Null(UIManager.Instance.TopMenu());
            Assert.Equal(before, camera.fieldOfView);
            Assert.Equal((int)before, Server.getPlayerOptions().FieldOfView);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Options_MutedGamePlaysNoSound(bool mute)
        {
            GameStart.Boot();
            OpenOptions().muteAmbienceWidget.toggle.value = mute;
            Assert.Equal(mute, Server.getPlayerOptions().MuteAmbience);
            AudioClip clip = new AudioClip();
            AudioSource menuSource = AudioManager.Instance.GetComponentsInChildren<AudioSource>()[(int)AudioManager.SoundContext.MENU];
            AudioClip before = menuSource.clip;

            AudioManager.PlaySound(clip, AudioManager.SoundContext.MENU);

            Assert.Equal(mute ? before : clip, menuSource.clip);
        }

        /// <summary>
        /// A monster's volume: its move's volume button shows the slider, which plays the monster's
        /// track at the slider's volume; the move's confirm keeps it (GameEntityMute), across starts.
        /// </summary>
        [Fact]
        public void Options_MonsterVolumeSliderIsKeptWhenItsMoveIsConfirmed()
        {
            string run = GameStart.Boot();
            UIGameEntity monster = Production.OnGrid(Production.Mossback);
            Production.Tap<MenuScript>(monster);
            Production.Press("ContextButton_Move");
            Production.Press("ContextButton_Volume");
            UISlider slider = ((VolumeAttachment)UIManager.Instance.hud.contextbar_.ButtonDictionary["ContextButton_Volume"].Attachments[0]).slider;

            slider.value = 0.4f;
            Assert.Equal(0.4f, monster.GetComponentInChildren<UnityCommon.Midi.MidiTrackInstance>().Volume);
            Assert.Equal(100, monster.getVolume());
            Production.Press("ContextButton_Confirm");

            Assert.Equal(40, monster.getVolume());
            GameStart.Boot(run);
            Assert.Equal(40, Production.OnGrid(Production.Mossback).getVolume());
        }

        // ---- 25 support ----

        [Fact]
        public void Support_MenuShowsPlayerAndFormSendsSavesToTheServer()
        {
            // server.txt points the game's server (and with it the support address) at this machine.
            int port;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://localhost:" + port + "/");
            server.Start();
            Task<string> received = Task.Run(() =>
            {
                HttpListenerContext context = server.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string path = context.Request.Url.AbsolutePath;
                context.Response.StatusCode = 200;
                context.Response.Close();
                return path + "\n" + body;
            });
            string run = GameStart.Boot();
            string serverFile = Path.Combine(Application.streamingAssetsPath, "server.txt");
            File.WriteAllText(serverFile, "server=http://localhost:" + port + "/\n");
            try
            {
                GameStart.Boot(run);
                Server.saveState();

                Social.Click(OpenOptions(), "Support");
                GameStart.Frames(2);
                SupportMenuScript support = UIManager.Instance.TopMenu().GetComponent<SupportMenuScript>();
                Assert.Contains(Server.userGameID.ToUpper(), support.solvedexId.text);
                Assert.Contains(ClientVersion.GetClientVersionString(), support.clientVersion.text);
                Assert.StartsWith("https://", Text("SUPPORT_URL"));
                Assert.Contains(Text("SUPPORT_URL") + "?supportId=" + Server.userGameID + "&", Opened(() => Social.Click(support, "ViewFAQ")));

                // The screen's contact form cannot load its page without a web view: it offers the
                // web form, and its send button sends the form.
                CSRSupportForm form = support.GetComponentInChildren<CSRSupportForm>();
                Assert.True(Engine.RunUntil(() => form.notificationCommFail.gameObject.activeSelf, 500));
                Assert.Contains(Text("SUPPORT_URL") + "?supportId=", Opened(() => Social.Click(support, "WebForm")));

                Social.Click(support, "TryAgain");
                Assert.True(OnlineTests.RunUntil(() => form.notification.gameObject.activeSelf, 10), "the form's answer does not show");
                string request = received.Result;
                Assert.StartsWith("/msm2csr", request);
                Assert.Contains("coupons.sav", request);
                Assert.Contains("MSM2", request);
            }
            finally
            {
                server.Stop();
                // Back to the default server for the tests that follow.
                File.WriteAllText(serverFile, "server=\n");
                GameStart.Boot(run);
            }
        }

        /// <summary>
        /// The options' privacy link opens the localized policy address; credits scroll and close.
        /// </summary>
        [Fact]
        public void Credits_ScrollToTheEndAndClose()
        {
            GameStart.Boot();
            OptionsMenuScript options = OpenOptions();
            Assert.StartsWith("https://", Text("PRIVACY_POLICY_URL"));
            Assert.Contains("Application.OpenURL: " + Text("PRIVACY_POLICY_URL"), Opened(() => Social.Click(options, "PrivacyPolicy")));
            Social.Click(options, "Credits");
            GameStart.Frames(2);
            CreditsMenuScript credits = UIManager.Instance.TopMenu().GetComponent<CreditsMenuScript>();
            GameStart.Frames(30);
            Assert.InRange(credits.scrollBar.value, 0.01f, 0.99f);

            Assert.True(Engine.RunUntil(() => UIManager.Instance.TopMenu() == null, 60 * credits.scrollTime + 10));
        }

        /// <summary>
        /// A level that is a fifth one asks for a rating (GameServerState.checkPlayerLevel queues
        /// the rate screen, which opens once no menu is): here XP is gained, a monster's mute (a
        /// command) raises the level to 10 and its deselect closes its order menu. "Yes" then rate
        /// opens the store page and keeps the level and revision rated; "no" then contact keeps
        /// nothing rated.
        /// </summary>
        [Theory]
        [InlineData("Positive", "Rate")]
        [InlineData("Negative", "ContactSupport")]
        public void Rate_AFifthLevelAsksForARating(string answer, string then)
        {
            Production.Boot();
            Server.getActivePlayer().addItem(PlayerStateBase.InventoryType.Default, GameServerStateBase.XPID(), 100000);
            Production.Tap<MenuScript>(Production.OnGrid(100));
            Production.Press("ContextButton_Mute");
            Production.Press("ContextButton_Deselect");
            Assert.Equal(10, Server.getActivePlayer().getLevel());

            RateGameScript rate = null;
            Assert.True(Engine.RunUntil(() => (rate = UIManager.Instance.FindActiveMenuOfType<RateGameScript>()) != null, 60), "no rate screen");
            Social.Click(rate, answer);
            GameStart.Frames(3);
            rate = UIManager.Instance.FindActiveMenuOfType<RateGameScript>();
            Assert.StartsWith("menu_rategame_" + answer.ToLower(), rate.name);
            string opened = Opened(() => Social.Click(rate, then));
            GameStart.Frames(3);

            Assert.Null(UIManager.Instance.FindActiveMenuOfType<RateGameScript>());
            Assert.Equal(then == "Rate", opened.Contains("Application.OpenURL: market://details?id="));
            Assert.Equal(then == "Rate" ? 10 : 0, Server.getPlayerOptions().RateLevel);
            Assert.Equal(then == "Rate", Server.getPlayerOptions().RateRevision == ClientVersion.Revision);
        }

        // ---- 26 tutorials ----

        /// <summary>
        /// A new player's intro tutorial plays through its taps: the Noggin's banner locks the
        /// island until its next, a pointer shows the store button, Mossback is dragged from the
        /// store's monster tab onto the island and confirmed, completing the tutorial's quest, and
        /// the goals button ends it, where the quest is collected; the next start completes the
        /// tutorial, and the completion is saved.
        /// </summary>
        [Fact]
        public void Tutorial_NewPlayerPlaysTheIntroThroughItsTaps()
        {
            string run = GameStart.Boot(atStart: true);
            Grid grid = Object.FindObjectOfType<Grid>();
            QuestStatic quest = Server.getStaticData().questList().Find(q => q.getDatabaseID() == 1);
            int mossbacks = Server.getIslandItems(1).Count(e => e.getEntityDatabaseID() == 100);
            System.Collections.Generic.List<string> steps = new System.Collections.Generic.List<string>();
            GameStart.PlayIntroTutorial(delegate(TutorialBase step)
            {
                steps.Add(step.GetType().Name);
                Assert.Same(quest, Server.getQuestManager().CurrentTutorial);
                if (step is TutorialNoggin)
                {
                    Assert.False(grid.GridTouchable);
                    Assert.True(UIManager.Instance.hud.contextbar_.Disabled);
                }
            });
            Assert.Equal(new[] { "TutorialNoggin", "TutorialStoreMonsterIntro", "TutorialStoreMonster", "TutorialToDoListIntro" }, steps);

            Assert.Equal(mossbacks + 1, Server.getIslandItems(1).Count(e => e.getEntityDatabaseID() == 100));
            Assert.True(Server.getQuestManager().isQuestCollected(Server.getActivePlayer(), quest));
            Assert.Null(UIManager.Instance.hud.Tutorial);
            Assert.True(grid.GridTouchable);
            Assert.False(UIManager.Instance.hud.contextbar_.Disabled);

            // The next start finds the set's quest collected: the tutorial is complete, and saved.
            GameStart.Boot(run, atStart: true);
            Assert.True(Engine.RunUntil(() => Server.getPlayerTutorialComplete(null), 600), "the tutorial was not completed");
            Assert.Null(UIManager.Instance.hud.Tutorial);
            GameStart.Boot(run, atStart: true);
            Assert.True(Server.getPlayerTutorialComplete(null));
        }

        // ---- 27 XP and level up ----

        [Fact]
        public void Level_XpFromPurchasesRaisesTheLevel()
        {
            // A new player, on in the session where the intro tutorial ended.
            GameStart.Boot(atStart: true);
            GameStart.PlayIntroTutorial();
            Assert.Equal(1, Server.getActivePlayer().getLevel());
            int island = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();

            // Hotel (500 coins) and Whirlpool (600 coins) give 50 and 60 XP: with the tutorial's 30,
            // 140 of the 100 needed.
            foreach (int[] buy in new[] { new[] { 305, 2, 16 }, new[] { 309, 16, 16 } })
            {
                GameEntityBuy cmd = Server.entityBuy_v2(buy[0], island, 0, buy[1], buy[2], false);
                Server.applyOffer(cmd, Server.findBestOffer(cmd, false));
                Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(cmd));
                Server.specialExecute_v2(cmd);
            }
            GameStart.Frames(10);

            Assert.Equal("2 40 250", Server.getActivePlayer().getLevel() + " " + Count(GameServerStateBase.XPID()) + " " + Server.xpToLevel());

            // The HUD's level bar steps its label up and queues the level-up menu, which opens with
            // the new level and what it unlocks (monsters first, by genes): Driftfin, Reedling, Teleporter, Stone Lamp, Lantern.
            Assert.True(Engine.RunUntil(() => UIManager.Instance.FindActiveMenuOfType<LevelUpMenuScript>() != null, 20000), "no level-up menu");
            LevelUpMenuScript levelUp = UIManager.Instance.FindActiveMenuOfType<LevelUpMenuScript>();
            Assert.Equal("2", UIManager.Instance.hud.levelLabel.text);
            Assert.Equal("2", levelUp.levelLabel.text);
            Assert.Equal(new[] { 103, 102, 307, 401, 23 }, levelUp.unlockGrid.GetComponentsInChildren<LevelUpEntry>().Select(e => e.EntityStatic.getDatabaseID()));

            // Done plays the exit, whose end closes the menu and tells the HUD's listeners the level.
            int told = 0;
            UIManager.Instance.hud.PlayerLevelUp += delegate(int level) { told = level; };
            Social.Click(levelUp, "Done");
            GameStart.Frames(3);
            Assert.Null(UIManager.Instance.TopMenu());
            Assert.Equal(2, told);
        }

        [Theory]
        [InlineData(0, ServerCommand.ValidationCode.ALREADY_HAS_ISLAND)]
        [InlineData(5, ServerCommand.ValidationCode.INVALID_ISLAND)]
        [InlineData(200, ServerCommand.ValidationCode.INVALID_ISLAND)]
        public void Level_GridIsAddedOnlyWhenMissingAndKnown(int gridId, ServerCommand.ValidationCode expected)
        {
            GameStart.Boot();
            int core = Server.getStaticData().getPlayerStaticState().getCoreIslandId();
            GameAddGrid grid = Server.addGrid(core, gridId);
            Server.applyOffer(grid, Server.findBestOffer(grid));
            Assert.Equal(expected, Server.commandValidate(grid));
        }

        // ---- 28 bulletin news ----

        /// <summary>
        /// A Bulletin Board bought in the store asks the ad network for its news as it comes up;
        /// the answer holds the news the ad stand-in's file lists, and a tap on the board opens
        /// the bulletin listing it.
        /// </summary>
        [Fact]
        public void Bulletin_TapOnTheStoreBoughtBoardShowsTheNews()
        {
            GameStart.Boot();
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Ads"));
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "Ads", "news_list.json"),
                "[{\"id\": 7, \"title\": \"Fair\", \"description\": \"A fair on the island\", \"action\": \"\", \"main_path\": \"\", \"icon_path\": \"\", \"placement\": \"news_list\"}]");
            Assert.True(Engine.RunUntil(() => MainGameHost.IslandLoaded, 600), "the island's entities did not load");
            Grid grid = Object.FindObjectOfType<Grid>();
            ContextBarScript bar = UIManager.Instance.hud.contextbar_;
            Production.Press("ContextButton_Shop");
            GameStart.Frames(3);
            BladeMenuScript store = UIManager.Instance.TopMenu().GetComponent<BladeMenuScript>();
            store.structureTab.gameObject.SendMessage("OnClick");
            GameStart.Frames(3);
            store.table.GetComponentsInChildren<BladeEntryGameEntity>().Single(e => e.EntityStatic.getDatabaseID() == 311).objectSprite.SendMessage("OnClick");
            store.bladeInfoScreen.buyButton.SendMessage("OnClick");
            GameStart.Frames(3);
            Production.Press("ContextButton_Confirm");
            Assert.True(Engine.RunUntil(() => grid.IslandEntityMap.Values.OfType<UIBullitinBoard>().Any(), 100), "no board on the island");
            GameStart.Frames(5);
            Assert.True(Server.getBulletinNews().isDataLoaded());
            Assert.True(Server.getBulletinNews().getUnseenNews());

            BulletinMenuScript bulletin = Production.Tap<BulletinMenuScript>(grid.IslandEntityMap.Values.OfType<UIBullitinBoard>().Single());
            GameStart.Frames(3);
            Assert.Equal("Fair", bulletin.entryList.grid.GetComponentsInChildren<BulletinEntryScript>().Single().titleLabel.text);
            Social.Click(bulletin, "Close");
            GameStart.Frames(5);
            Assert.Null(UIManager.Instance.TopMenu());
        }

        // ---- 29 referral codes ----

        static SubmitReferralMenuScript OpenReferral()
        {
            Social.Click(OpenOptions(), "Referral");
            GameStart.Frames(2);
            return UIManager.Instance.TopMenu().GetComponent<SubmitReferralMenuScript>();
        }

        [Theory]
        [InlineData("ABC", false)]
        [InlineData("ABCD", true)]
        [InlineData("ABCDEFGHIJKLMNOPQRSTUVWXY", false)]
        public void Referral_OnlyACodeOfValidLengthCanBeSubmitted(string code, bool enabled)
        {
            GameStart.Boot();
            SubmitReferralMenuScript referral = OpenReferral();
            Assert.False(referral.referralContent.submitButton.isEnabled);

            referral.referralContent.input.value = code;

            Assert.Equal(enabled, referral.referralContent.submitButton.isEnabled);
        }
    }
}
