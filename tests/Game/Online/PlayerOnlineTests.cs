using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using GameServerStandIn;
using UnityEngine;
using UnityIAP;
using Xunit;
using StandIn = GameTests.OnlineTests.StandIn;

namespace GameTests
{
    /// <summary>
    /// The player's own online jobs against the game server stand-in: daily goals, the star
    /// chart's board, purchases, referral codes, admin presets, logout and
    /// the already-logged-in popup.
    /// </summary>
    [Collection("Engine")]
    public class PlayerOnlineTests
    {
        static GameServerState Server
        {
            get { return GameServerState.Instance; }
        }

        static PlayerState Player
        {
            get { return Server.getActivePlayer(); }
        }

        /// <summary>
        /// The server's copy of the signed-in player.
        /// </summary>
        static PlayerState Stored(StandIn server)
        {
            return new PlayerState(Server.getClientVersion(), new Accounts(server.accounts).Find(SOLVEDEXAuth.Instance.Token).state);
        }

        static bool RunUntil(Func<bool> cond)
        {
            return OnlineTests.RunUntil(cond, 10);
        }

        static string TopNotification()
        {
            GameObject top = UIManager.Instance.TopMenu();
            NotificationScript notification = top == null ? null : top.GetComponent<NotificationScript>();
            return notification == null ? null : notification.notificationText_.text;
        }

        static OptionsMenuScript OpenOptions()
        {
            Production.Press("ContextButton_Options");
            GameStart.Frames(2);
            return UIManager.Instance.TopMenu().GetComponent<OptionsMenuScript>();
        }

        /// <summary>
        /// The options' cheat root, its preset button (the preset popup opens once the options
        /// close), the name typed and the popup's load.
        /// </summary>
        static void LoadPreset(string name)
        {
            OptionsMenuScript options = OpenOptions();
            Social.Click(options, "ShowCheats");
            Social.Click(options, "LoadPreset");
            LoadPresetPopup popup = null;
            Assert.True(Engine.RunUntil(() => (popup = UIManager.Instance.FindActiveMenuOfType<LoadPresetPopup>()) != null, 60), "no preset popup");
            popup.presetNameInput.value = name;
            Social.Click(popup, "Load");
        }

        /// <summary>
        /// A preset kept in the stand-in's presets folder: the player's stored state with 1,000
        /// more coins and a daily goal (a generated quest, as the game server's daily answer
        /// carries them).
        /// </summary>
        static void WritePreset(StandIn server, string name)
        {
            PlayerState preset = Stored(server);
            preset.addItem(PlayerStateBase.InventoryType.Default, GameServerStateBase.CoinsID(), 1000);
            preset.getActiveQuests().Add(AdventureQuestTests.DailyQuest());
            Directory.CreateDirectory(Path.Combine(server.accounts, "presets"));
            File.WriteAllText(Path.Combine(server.accounts, "presets", name + ".json"), preset.toJson().toString());
        }

        static long Coins(PlayerState player)
        {
            return player.getInventory().count(GameServerStateBase.CoinsID());
        }

        static long Diamonds(PlayerState player)
        {
            return player.getInventory().count(GameServerStateBase.DiamondsID());
        }

        // ---- 32 admin presets ----

        /// <summary>
        /// The popup's request answers with the preset the server holds, which becomes the player
        /// on the client and the server; a name it does not hold shows the server's error.
        /// </summary>
        [Fact]
        public void AdminPreset_TheServersPresetBecomesThePlayer_AnUnknownOneShowsTheServersError()
        {
            using (StandIn server = new StandIn())
            {
                OnlineTests.BootOnline(server);
                long rich = Coins(Stored(server)) + 1000;
                WritePreset(server, "rich");

                LoadPreset("rich");
                Assert.True(RunUntil(() => Coins(Player) == rich), "the preset did not arrive");
                Assert.Equal(rich, Coins(Stored(server)));
                Assert.Equal(1, Server.getQuestManager().getNumDailyQuests(Player));
                Assert.Equal(Server.getActivePlayer().getUserId(), Stored(server).getUserId());

                LoadPreset("poor");
                Assert.True(RunUntil(() => TopNotification() != null), "no error was shown");
                Assert.Equal("No preset named poor", TopNotification());
                Assert.Equal(rich, Coins(Player));
            }
        }

        // ---- 11 daily goals ----

        /// <summary>
        /// The goal menu's replace button and its confirmation: the server takes the diamonds and
        /// the goal; the shared quest code makes no new daily goal, so none arrives.
        /// </summary>
        [Fact]
        public void DailyGoal_ReplacedThroughTheGoalMenu_TheServerTakesItAndHasNoNewOneToGive()
        {
            using (StandIn server = new StandIn())
            {
                OnlineTests.BootOnline(server);
                WritePreset(server, "daily");
                LoadPreset("daily");
                Assert.True(RunUntil(() => Server.getQuestManager().getNumDailyQuests(Player) == 1), "the preset did not arrive");
                long diamonds = Diamonds(Player);

                UIManager.Instance.hud.goalsButton.SendMessage("OnClick");
                GameStart.Frames(5);
                GoalMenuScript menu = UIManager.Instance.TopMenu().GetComponent<GoalMenuScript>();
                QuestListEntryScript entry = menu.grid.GetComponentsInChildren<QuestListEntryScript>(true).First(e => e.getQuest() != null && e.getQuest().isGenerated());
                entry.dailyCancelButton.SendMessage("OnClick");
                Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");

                Assert.True(RunUntil(() => Server.outstandingCommands() == 0 && Diamonds(Stored(server)) == diamonds - 5), "the server did not take the replacement");
                Assert.Equal(0, Server.getQuestManager().getNumDailyQuests(Stored(server)));
                GameStart.Frames(5);
                Assert.Equal(diamonds - 5, Diamonds(Player));
                Assert.Equal(0, Server.getQuestManager().getNumDailyQuests(Player));
            }
        }

        // ---- 18 star chart ----

        /// <summary>
        /// A player who has finished the tutorial (it ends once the island is up) starts the next
        /// run on the star chart, which asks the server for a board: the board lasts until its
        /// window ends, so the chart's menu offers no buyout by itself.
        /// </summary>
        [Fact]
        public void StarChart_TheServersNewBoardRunsUntilItsWindowEnds()
        {
            using (StandIn server = new StandIn())
            {
                string run = OnlineTests.BootOnline(server);
                Assert.True(Engine.RunUntil(() => MainGameHost.IslandLoaded, 600), "the island's entities did not load");
                GameStart.Frames(10);
                GameStart.Boot(run, atStart: true);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<ZodiacMiniGame>());

                Assert.True(RunUntil(() => Player.getActiveBoardProgress() != null), "no board arrived");
                SpinnerBoardProgress board = Player.getActiveBoardProgress();
                Assert.Equal(700, board.getStaticData().getDatabaseID());
                Assert.Equal(board.getStaticData().getBoardTimer(Server.getTime()).endTime(), board.getBoardExpiry());
                Assert.True(board.getBoardExpiry().isAfter(Server.getTime()));
                Assert.Equal(board.getBoardExpiry(), Stored(server).getActiveBoardProgress().getBoardExpiry());
                GameStart.Frames(10);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<ZodiacStarChartMenuScript>());
                Assert.Null(UnityEngine.Object.FindObjectOfType<ZodiacBoardBuyoutConfirmation>());
            }
        }

        // ---- 22 purchases ----

        /// <summary>
        /// Online the HUD's sale sticker opens the special offers with the catalogue's bundle pack,
        /// and the diamond store lists the catalogue's packs; a tap on Buy or a pack goes to the
        /// store, which answers unpaid, and nothing is granted. A receipt sent for verification anyway
        /// is not one a store took: the server verifies none and the store shows the failure.
        /// </summary>
        [Fact]
        public void Purchase_TheServerVerifiesNoReceipt_TheStoreShowsTheFailureAndNothingIsGranted()
        {
            using (StandIn server = new StandIn())
            {
                OnlineTests.BootOnline(server);
                long diamonds = Diamonds(Player);

                // The HUD's sale sticker shows the catalogue's bundle pack; a tap opens the special
                // offers, which list it, and its Buy goes to the store, which answers unpaid.
                HUDSaleSticker sticker = UIManager.Instance.hud.saleSticker;
                Assert.True(RunUntil(() => sticker.GetComponent<BoxCollider>().enabled), "no sale sticker");
                sticker.SendMessage("OnClick");
                SpecialIAPMenuScript offers = UIManager.Instance.TopMenu().GetComponent<SpecialIAPMenuScript>();
                Social.Click(offers.grid.GetComponentsInChildren<SpecialIAPWidget>().Single(), "Buy");
                Assert.Equal("bundlepack_small", Server.delayedPurchase.purchaseId);
                Assert.True(RunUntil(() => Server.delayedPurchase == null && !IAPHandler.Instance.purchaseLock), "the purchase did not end");
                Assert.Equal(diamonds, Diamonds(Player));

                Social.Click(UIManager.Instance.hud, "DiamondPurchaseButton");
                IAPMenuScript menu = UIManager.Instance.TopMenu().GetComponent<IAPMenuScript>();

                // Online the store lists the catalogue's diamond packs; the small pack's row is tapped.
                IAPPurchaseEntry[] rows = menu.grid.GetComponentsInChildren<IAPPurchaseEntry>();
                Assert.Equal(new[] { "diamonds_small", "diamonds_large" }, rows.Select(r => r.ItemData.Id));
                rows.Single(r => r.ItemData.Id == "diamonds_small").SendMessage("OnClick");
                // The store answers unpaid: the purchase ends and nothing is granted.
                Assert.True(RunUntil(() => Server.delayedPurchase == null && !IAPHandler.Instance.purchaseLock && !menu.blocker.gameObject.activeSelf), "the purchase did not end");
                Assert.Equal(diamonds, Diamonds(Player));

                // A receipt sent for verification all the same is not one a store took: the server
                // verifies none and the store shows the failure.
                PurchasableItem pack = IAPHandler.Instance.getItems(GameServerStateBase.DiamondsID()).Single(p => p.Id == "diamonds_small");
                ClientGameMakePurchase purchase = new ClientGameMakePurchase(Server.getTime(), Server.getPlayerUserID(), pack);
                GameVerifyPurchase verify = Server.verifyPurchase("{\"fake\":true}", purchase, "android");
                Server.applyOffer(verify, Server.findBestOffer(verify));
                Assert.True(Server.isValidCommand(verify, true));
                Server.commandExecute(verify);

                Assert.True(RunUntil(() => menu.failure.activeInHierarchy), "the store showed no failure");
                Assert.Equal(UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("PURCHASE_FAILED_MESSAGE"), menu.failure.GetComponentInChildren<UILabel>().text);
                Assert.Equal(diamonds, Diamonds(Player));
                Assert.Equal(diamonds, Diamonds(Stored(server)));
                Assert.Empty(Stored(server).mailbox.mail);
            }
        }

        // ---- 29 referral codes ----

        static SubmitReferralMenuScript SubmitReferral(string code)
        {
            Social.Click(OpenOptions(), "Referral");
            GameStart.Frames(2);
            SubmitReferralMenuScript referral = UIManager.Instance.TopMenu().GetComponent<SubmitReferralMenuScript>();
            referral.referralContent.input.value = code;
            Social.Click(referral, "Submit");
            return referral;
        }

        /// <summary>
        /// A second player enters the first one's friend code: the server knows it and lists the
        /// referral's gifts (kept in its folder), the code is redeemed and the gifts arrive as a
        /// mail; a code no player holds is refused.
        /// </summary>
        [Fact]
        public void Referral_AnotherPlayersFriendCodeGivesItsGiftsByMail_AnUnknownCodeIsRefused()
        {
            using (StandIn server = new StandIn())
            {
                OnlineTests.BootOnline(server);
                string code = Player.getFriendCode();
                string run = OnlineTests.BootOnline(server);
                Assert.NotEqual(code, Player.getFriendCode());
                Directory.CreateDirectory(Path.Combine(server.accounts, "referral"));
                File.WriteAllText(Path.Combine(server.accounts, "referral", "gifts.json"), "{\"gifts\": [[1, 250]]}");

                SubmitReferralMenuScript referral = SubmitReferral(code);
                Assert.False(referral.referralContent.gameObject.activeSelf);
                Assert.True(referral.blocker.enabled);
                ReferralValidationContentScript validation = referral.validationContent.GetComponent<ReferralValidationContentScript>();
                Assert.True(validation.loadingSpinner.activeSelf);
                Assert.True(RunUntil(() => !validation.loadingSpinner.activeSelf), "the server did not answer the code");
                Assert.Equal("+250", validation.rewardPanel.GetComponentInChildren<UILabel>().text);
                Social.Click(referral, "Close");
                GameStart.Frames(2);

                referral = SubmitReferral("NOSUCHCODE");
                Assert.True(RunUntil(() => TopNotification() != null), "the unknown code was not refused");
                Assert.Equal(SOLVEDEXLocalization.Instance.getString("ERROR_UNKNOWN_FAILURE"), TopNotification());
                GameStart.Frames(2);
                Assert.True(referral == null, "the referral menu stayed open");

                // The next start sends the redeem.
                GameStart.Boot(run);
                Assert.True(RunUntil(() => Stored(server).mailbox.containsMailWithID("referral-" + code)), "the gifts were not mailed");
                MailSystem.Attachment gift = Stored(server).mailbox["referral-" + code].attachments.Single().Value;
                Assert.Equal(new[] { 1, 250 }, new[] { gift.dbId, gift.amount });
            }
        }

        // ---- 34 logout ----

        /// <summary>
        /// The options' logout and its confirmation: the server's answer finishes the logout and
        /// the start screen's login button comes back; logging in again opens the same account.
        /// </summary>
        [Fact]
        public void Logout_TheServersAnswerLogsOut_AndTheLoginButtonSignsInAgain()
        {
            using (StandIn server = new StandIn())
            {
                OnlineTests.BootOnline(server);
                string userGameId = SOLVEDEXAuth.Instance.UserGameId;
                string userId = Player.getUserId();

                Social.Click(OpenOptions(), "LogOut");
                Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");
                Assert.StartsWith("menu_popup_logging_out", UIManager.Instance.TopMenu().name);

                GameStartLoadScreen screen = null;
                Assert.True(RunUntil(() => (screen = UnityEngine.Object.FindObjectOfType<GameStartLoadScreen>()) != null && screen.LoginButton.activeSelf), "the login button did not come back");
                Assert.False(SOLVEDEXAuth.Instance.IsLoggedIn);
                Assert.True(SOLVEDEXAuth.Instance.isLoggedOut());

                // The start screen's account info (the game's support page for the account, then
                // closed).
                Social.Click(screen, "AccountInfo");
                LoginAccountInfoMenuScript info = UIManager.Instance.TopMenu().GetComponent<LoginAccountInfoMenuScript>();
                GameStart.Frames(3);
                Assert.Contains(PlayerTests.Text("SUPPORT_URL") + "?supportId=", PlayerTests.Opened(() => Social.Click(info, "ViewFAQ")));
                Social.Click(info, "Close");
                GameStart.Frames(3);
                Assert.True(info == null, "the account info stayed open");

                bool loaded = false;
                System.Action onLoaded = delegate { loaded = true; };
                GameStartLoadScreen.onGameStartLoadComplete += onLoaded;
                Social.Click(screen, "LoginButton");
                Assert.True(Engine.RunUntil(() => loaded, GameStart.MaxFrames));
                GameStartLoadScreen.onGameStartLoadComplete -= onLoaded;
                Assert.Equal(userGameId, SOLVEDEXAuth.Instance.UserGameId);
                Assert.Equal(userId, Player.getUserId());
            }
        }

        /// <summary>
        /// A new install of the same account (its sign-in as the device's keychain holds it) starts
        /// while the first device holds the session: the server refuses it (16) and the popup asks;
        /// Retry asks again, Kick takes the session over and the account's player loads.
        /// </summary>
        [Fact]
        public void AlreadyLoggedIn_AnotherDeviceIsAsked_AndKickTakesTheSessionOver()
        {
            using (StandIn server = new StandIn())
            {
                OnlineTests.BootOnline(server);
                string userId = Player.getUserId();
                string keychain = Path.Combine(Application.persistentDataPath, "AuthClient", "account.json");
                string signIn = File.ReadAllText(keychain);
                int session = new Accounts(server.accounts).Find(SOLVEDEXAuth.Instance.Token).session;

                string run = GameStart.Boot(atStart: true);
                File.WriteAllText(keychain, signIn);
                MainGameHost.PlayOnline(server.Port);
                AlreadyLoggedInPopupScript popup = null;
                Func<bool> asked = () => (popup = UnityEngine.Object.FindObjectOfType<AlreadyLoggedInPopupScript>()) != null;
                GameStart.Boot(run, true, asked);
                AlreadyLoggedInPopupScript first = popup;
                Social.Click(first, "RetryLogin");
                Assert.True(RunUntil(() => first == null && asked()), "Retry was not asked again");

                Social.Click(popup, "KickAccount");
                Assert.True(RunUntil(() => MainGameHost.LoadComplete), "the takeover did not load");
                Assert.Equal(userId, Player.getUserId());
                Assert.NotEqual(session, new Accounts(server.accounts).Find(SOLVEDEXAuth.Instance.Token).session);
            }
        }
    }
}
