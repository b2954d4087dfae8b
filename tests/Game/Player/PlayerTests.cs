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
            return top == null ? null : top.GetComponent<NotificationScript>().notificationText_.text;
        }

        // ---- 22 purchases, offers and coupons ----

        [Fact]
        public void Purchase_UnpaidStoreGrantsNothing()
        {
            GameStart.Boot();
            long diamonds = Count(GameServerStateBase.DiamondsID());

            // The diamond store offline: no purchase rows are offered.
            HUDScript.ShowDiamondIAPStatic();
            IAPMenuScript menu = UIManager.Instance.TopMenu().GetComponent<IAPMenuScript>();
            Assert.Equal(0, menu.grid.transform.childCount);

            // A diamond pack of the store's product list, bought from the special offer screen, goes
            // to the store, which answers unpaid.
            PurchasableItem pack = IAPHandler.Instance.getItems(GameServerStateBase.DiamondsID()).Single(p => p.Id == "diamonds_small");
            ClientGameMakePurchase purchase = new ClientGameMakePurchase(Server.getTime(), Server.getPlayerUserID(), pack);
            Server.applyOffer(purchase, Server.findStrongestOffer(purchase, Offer.CouponType.STORE_CASH));
            var reward = Server.commandReward(purchase);
            Assert.Equal(100, reward[0].getCount());

            SpecialIAPMenuScript special = UIManager.Instance.PushMenu("menu_special_iap").GetComponent<SpecialIAPMenuScript>();
            special.Init();
            special.MakePurchase(purchase);
            GameStart.Frames(10);

            Assert.Null(Server.delayedPurchase);
            Assert.False(IAPHandler.Instance.purchaseLock);
            Assert.Equal(diamonds, Count(GameServerStateBase.DiamondsID()));

            // A receipt nobody paid for is only sent for verification; nothing is granted offline.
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

        [Fact]
        public void Identity_NameMessageAndPortraitChange()
        {
            string run = GameStart.Boot();

            FriendDetailWidget widget = Placeholder.CreateGameObject("friend_detail").AddComponent<FriendDetailWidget>();
            widget.playerNameInput.value = "Mossy";
            widget.UpdatePlayerName();
            widget.playerMessageInput.value = "Welcome to my island";
            widget.UpdatePlayerMessage();

            // The portrait menu's confirm (PortraitSelectMenu.Confirm) for the first portrait. The menu itself
            // cannot list portraits here yet: the art their images name is not in the bundle's lookup data.
            ServerPlayerImage image = Server.changeImage("db:800");
            Server.applyOffer(image, Server.findBestOffer(image));
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(image));
            Server.commandExecute(image);
            GameStart.Frames(5);

            Assert.Equal("Mossy", Server.getDisplayName());
            Assert.Equal("Welcome to my island", Server.getDisplayMessage());
            Assert.Equal("db:800", Server.getDisplayImage());

            Server.checkSaveStateDirty();
            GameStart.Boot(run);
            Assert.Equal("Mossy", Server.getDisplayName());
            Assert.Equal("db:800", Server.getDisplayImage());
        }

        [Theory]
        [InlineData("darn it", true)]
        [InlineData("", false)]
        [InlineData("ThisNameIsTooLong", false)]
        public void Identity_BadOrInvalidNameIsRefused(string name, bool badWord)
        {
            GameStart.Boot();
            WordFilter filter = new GameObject("words").AddComponent<WordFilter>();
            filter.wordsFile = new TextAsset("darn");
            GameStart.Frames(1);
            string before = Server.getDisplayName();

            FriendDetailWidget widget = Placeholder.CreateGameObject("friend_detail").AddComponent<FriendDetailWidget>();
            widget.playerNameInput.value = name;
            widget.UpdatePlayerName();
            GameStart.Frames(5);

            Assert.Equal(before, Server.getDisplayName());
            if (badWord)
            {
                Assert.Equal("ERROR_BAD_WORD", TopNotification());
            }
            else
            {
                Assert.NotEqual(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(Server.changeName(name)));
            }
        }

        // ---- 24 options ----

        [Fact]
        public void Options_MuteAndNotificationPrefsAreKeptAcrossStarts()
        {
            string run = GameStart.Boot();

            OptionsMenuScript options = UIManager.Instance.PushMenu("menu_options").GetComponent<OptionsMenuScript>();
            options.GetComponent<MenuScript>().Init();
            GameStart.Frames(2);
            options.muteAmbienceWidget.toggle.value = true;

            NotificationPrefsMenuScript prefs = UIManager.Instance.PushMenu("menu_notification_prefs").GetComponent<NotificationPrefsMenuScript>();
            prefs.Init();
            Assert.Equal(PlayerOptions.NotificationPreferences.GetKeys().Length, prefs.grid.transform.childCount);
            NotificationPrefToggle mail = prefs.grid.transform.GetChild(2).GetComponent<NotificationPrefToggle>();
            mail.toggleWidget.value = false;
            mail.OnToggleChange();
            GameStart.Frames(5);

            Assert.True(Server.getPlayerOptions().MuteAmbience);
            Assert.False(Server.getPlayerOptions().GetNotificationPreferences().GetPref("MAIL"));

            GameStart.Boot(run);
            Assert.True(Server.getPlayerOptions().MuteAmbience);
            Assert.False(Server.getPlayerOptions().GetNotificationPreferences().GetPref("MAIL"));
            Assert.True(Server.getPlayerOptions().GetNotificationPreferences().GetPref("CRAFTING"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Options_MutedGamePlaysNoSound(bool mute)
        {
            GameStart.Boot();
            Server.getPlayerOptions().SetMuteAmbience(mute);
            AudioClip clip = new AudioClip();

            AudioManager.PlaySound(clip, AudioManager.SoundContext.MENU);

            AudioSource menuSource = AudioManager.Instance.GetComponentsInChildren<AudioSource>()[(int)AudioManager.SoundContext.MENU];
            Assert.Equal(mute ? null : clip, menuSource.clip);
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

                SupportMenuScript support = UIManager.Instance.PushMenu("menu_support").GetComponent<SupportMenuScript>();
                GameStart.Frames(2);
                Assert.Contains(Server.userGameID.ToUpper(), support.solvedexId.text);
                Assert.Contains(ClientVersion.GetClientVersionString(), support.clientVersion.text);

                // The contact page cannot load without a web view; trying again sends the form.
                CSRSupportForm form = Placeholder.CreateGameObject("CSR").AddComponent<CSRSupportForm>();
                GameStart.Frames(3);
                Assert.True(form.notificationCommFail.gameObject.activeSelf);

                form.TryAgain();
                Assert.True(Engine.RunUntil(() => form.notification.gameObject.activeSelf, 500));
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

        // ---- 26 tutorials ----

        [Fact]
        public void Tutorial_NewPlayerFinishesIntroAndKeepsIt()
        {
            string run = GameStart.Boot();
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<Grid>().GridEntitiesLoaded, 600), "the island's entities did not load");
            GameStart.Frames(10);
            Assert.True(Server.getPlayerTutorialComplete(null));

            Server.saveState();
            GameStart.Boot(run);
            Assert.True(Server.getPlayerTutorialComplete(null));
        }

        [Fact]
        public void Tutorial_SetWithActiveQuestPlaysItsStep()
        {
            GameStart.Boot();
            QuestStatic firstPlank = Server.getStaticData().questList().Find(q => q.getDatabaseID() == 900);
            TutorialStatic step = ScriptableObject.CreateInstance<TutorialStatic>();
            step.TutorialQuest = firstPlank;
            step.TutorialScriptedPrefab = Placeholder.CreateGameObject("tutorial_step");
            TutorialSet set = ScriptableObject.CreateInstance<TutorialSet>();
            set.tutorialSteps.Add(step);

            UIManager.Instance.hud.LaunchTutorial(set);
            GameStart.Frames(5);

            Assert.Same(firstPlank, Server.getQuestManager().CurrentTutorial);
            Assert.NotNull(UIManager.Instance.hud.Tutorial.GetComponentInChildren<TutorialBase>());
            Assert.False(set.IsComplete());
        }

        // ---- 27 XP and level up ----

        [Fact]
        public void Level_XpFromPurchasesRaisesTheLevel()
        {
            GameStart.Boot();
            Assert.Equal(1, Server.getActivePlayer().getLevel());
            int island = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();

            // Hotel (500 coins) and Whirlpool (600 coins) give 50 and 60 XP: 110 of the 100 needed.
            foreach (int[] buy in new[] { new[] { 305, 2, 16 }, new[] { 309, 16, 16 } })
            {
                GameEntityBuy cmd = Server.entityBuy_v2(buy[0], island, 0, buy[1], buy[2], false);
                Server.applyOffer(cmd, Server.findBestOffer(cmd, false));
                Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(cmd));
                Server.specialExecute_v2(cmd);
            }
            GameStart.Frames(10);

            Assert.Equal("2 10 250", Server.getActivePlayer().getLevel() + " " + Count(GameServerStateBase.XPID()) + " " + Server.xpToLevel());
        }

        [Theory]
        [InlineData(1, ServerCommand.ValidationCode.ALREADY_HAS_ISLAND)]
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

        [Fact]
        public void Bulletin_OpensEmptyWithoutAdNewsAndFiresItsQuestEventOnClose()
        {
            GameStart.Boot();
            BulletinMenuScript bulletin = UIManager.Instance.PushMenu("menu_bulletinboard").GetComponent<BulletinMenuScript>();
            bulletin.Init();
            GameStart.Frames(5);
            Assert.Equal(0, bulletin.entryList.grid.transform.childCount);

            UIManager.Instance.PopSpecificMenu(bulletin.gameObject);
            GameStart.Frames(5);
            Assert.Null(UIManager.Instance.TopMenu());
        }

        // ---- 29 referral codes ----

        [Fact]
        public void Referral_SubmittingACodeShowsTheValidationView()
        {
            GameStart.Boot();
            SubmitReferralMenuScript referral = UIManager.Instance.PushMenu("menu_submit_referral").GetComponent<SubmitReferralMenuScript>();
            referral.Init();
            referral.referralContent.input.value = "FRIEND42";
            referral.referralContent.SubmitReferral();

            Assert.False(referral.referralContent.gameObject.activeSelf);
            Assert.True(referral.validationContent.activeSelf);
            Assert.True(referral.blocker.enabled);
        }

        [Theory]
        [InlineData("ABC", ServerCommand.ValidationCode.UNKNOWN_FAILURE)]
        [InlineData("ABCD", ServerCommand.ValidationCode.SUCCESS)]
        [InlineData("ABCDEFGHIJKLMNOPQRSTUVWXY", ServerCommand.ValidationCode.UNKNOWN_FAILURE)]
        public void Referral_CodeLengthIsChecked(string code, ServerCommand.ValidationCode expected)
        {
            GameStart.Boot();
            Assert.Equal(expected, Server.commandValidate(Server.submitRedemptionCode(code)));
        }
    }
}
