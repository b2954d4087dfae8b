/*
 * Checks what a start does to the player and the save. A first boot creates the player from the
 * static catalogue values on island 1. A second boot on the same run folder brings back a purchase
 * made before it. Pausing writes the session file, and the load screen's sign-in handlers switch
 * between the login button and an error popup. All tests act on the shared GameServerState,
 * UIManager and GameStateManager singletons.
 */
using System.IO;
using Game;
using Game.Shared.Command;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these never run alongside other
    /// tests on the shared engine singletons.
    /// </summary>
    [Collection("Engine")]
    public class StartTests
    {
        /// <summary>
        /// Reads the coin count by the coins item's database id from the static player data, so it
        /// follows the catalogue rather than a fixed id.
        /// </summary>
        static long Coins()
        {
            PlayerState player = GameServerState.Instance.getActivePlayer();
            return player.getInventory().count(GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins().getDatabaseID());
        }

        [Fact]
        public void FirstStart_CreatesThePlayerFromTheCatalogue_OnTheCoreIsland()
        {
            GameStart.Boot(atStart: true);
            // Runs two seconds' worth of frames before the HUD labels are read.
            GameStart.Frames(2 * Engine.FramesPerSecond);

            PlayerState player = GameServerState.Instance.getActivePlayer();
            Assert.Equal(5000, Coins());
            Assert.Equal(50, player.getInventory().count(GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds().getDatabaseID()));
            Assert.Equal(1, player.getLevel());
            HUDScript hud = UIManager.Instance.hud;
            // The label uses a thousands separator: 5000 coins show as "5,000".
            Assert.Equal("5,000", hud.coinsLabel.text);
            Assert.Equal("50", hud.diamondLabel.text);
            Assert.Equal("1", hud.levelLabel.text);

            IslandDataContainer island = GameStateManager.Instance.GetCurrentIsland();
            Assert.Equal(1, island.getDatabaseID());
            int objects = 0;
            foreach (WorldEntity entity in player.getIslandByID(1).getInstanceItems())
            {
                objects++;
            }
            // Grid 0's entities; grid 1 opens at level 3.
            Assert.Equal(12, objects);
        }

        [Fact]
        public void SecondStart_LoadsTheSavedPlayer_WithItsChanges()
        {
            // Boot returns the run's folder; passing it to Boot again below restarts on that
            // folder's saved data.
            string run = GameStart.Boot();
            string userId = GameServerState.Instance.getActivePlayer().getUserId();
            long coins = Coins();
            // A Flower Bed (400, 50 coins) bought onto the core island's grid 0.
            GameEntityBuy buy = GameServerState.Instance.entityBuy_v2(400, 1, 0, 18, 18, false);
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, GameServerState.Instance.commandValidate(buy));
            GameServerState.Instance.commandExecute(buy);
            GameStart.Frames(10);
            // Writes the dirty state to disk; the next line requires at least one .sav file under
            // the pack folder.
            GameServerState.Instance.checkSaveStateDirty();
            Assert.True(Directory.GetFiles(Path.Combine(Application.persistentDataPath, GameServerState.packName), "*.sav", SearchOption.AllDirectories).Length > 0);

            GameStart.Boot(run);

            Assert.Equal(userId, GameServerState.Instance.getActivePlayer().getUserId());
            // After the restart the Flower Bed's 50-coin price must still be spent: for example,
            // 5000 before the buy gives 4950.
            Assert.Equal(coins - 50, Coins());
            int flowerBeds = 0;
            foreach (WorldEntity entity in GameServerState.Instance.getActivePlayer().getIslandByID(1).getInstanceItems())
            {
                if (entity.getStaticData().getDatabaseID() == 400)
                {
                    flowerBeds++;
                }
            }
            Assert.Equal(1, flowerBeds);
        }
    

        /// <summary>
        /// Sent to the background, the game saves its session.
        /// </summary>
        [Fact]
        public void GoingToTheBackground_SavesTheSession()
        {
            GameStart.Boot();
            string saves = Path.Combine(Application.persistentDataPath, GameServerState.packName);
            // Existing session files are removed first, so only a file written by the pause can
            // satisfy the assertion.
            foreach (string file in Directory.GetFiles(saves, "sessionData.sav", SearchOption.AllDirectories))
            {
                File.Delete(file);
            }

            // Sends Unity's OnApplicationPause(true) message, as the engine does when the app goes
            // to the background.
            Object.FindObjectOfType<GameStartLoadScreen>().SendMessage("OnApplicationPause", true);

            Assert.NotEmpty(Directory.GetFiles(saves, "sessionData.sav", SearchOption.AllDirectories));
        }

        // The load screen's sign-in handlers: a cancelled sign-in brings back the login button,
        // a failed one shows the error popup over the load screen.
        [Fact]
        public void SignIn_CancelledShowsLoginButton_FailedShowsError()
        {
            GameStart.Boot();
            GameStartLoadScreen screen = UnityEngine.Object.FindObjectsOfType<GameStartLoadScreen>()[0];

            // The button is hidden first, so the next assertion shows that OnLoginCancelled turned
            // it back on.
            screen.LoginButton.SetActive(false);
            screen.OnLoginCancelled();
            Assert.True(screen.LoginButton.activeSelf);
            Assert.False(screen.LoadStatusObject.activeSelf);

            screen.OnLoginError(AuthClientPlugin.AuthClientError.NO_SAVED_LOGIN, "no login");
            NotificationScript popup = UIManager.Instance.TopMenu().GetComponent<NotificationScript>();
            Assert.NotNull(popup);
            // Unity appends "(Clone)" to the names of instantiated objects, so it is stripped
            // before comparing.
            Assert.Equal("menu_login_notification", UIManager.Instance.TopMenu().name.Replace("(Clone)", ""));
            Assert.Equal("", screen.LoadGameUIStatusLabel.text);
        }
    }
}
