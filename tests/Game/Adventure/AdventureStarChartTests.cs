using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Job 18: star charts. A player who finished the tutorial and has a daily spin starts on the
    /// star chart; ZodiacMiniGame asks for a board there (bonusNewBoard, answered offline by the
    /// game itself). The spin and the collect are the calls ZodiacStarChartMenuScript.RollDice and
    /// ZodiacMiniGame.CollectBoardReward make: RollDice hands the loot to the dice roller, whose
    /// die endpoints and roll animations are set in the menu prefab, which the project does not hold.
    /// </summary>
    [Collection("Engine")]
    public class AdventureStarChartTests
    {
        static GameServerState Server { get { return GameServerState.Instance; } }
        static PlayerState Player { get { return GameServerState.Instance.getActivePlayer(); } }

        static ServerCommand.ValidationCode Validate(ServerCommand command)
        {
            Server.applyOffer(command, Server.findBestOffer(command, false));
            return Server.commandValidate(command);
        }

        static void Execute(ServerCommand command)
        {
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Validate(command));
            Server.commandExecute(command);
        }

        /// <summary>
        /// A player who has finished the tutorial (it ends once the island is up) starts the next
        /// run on the star chart.
        /// </summary>
        static ZodiacMiniGame StartOnTheStarChart()
        {
            string run = GameStart.Boot();
            Assert.True(UnityEngine.Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<Grid>().GridEntitiesLoaded, 600), "the island's entities did not load");
            GameStart.Frames(10);
            Server.saveState();
            GameStart.Boot(run);
            GameStart.Frames(5);
            return UnityEngine.Object.FindObjectOfType<ZodiacMiniGame>();
        }

        [Fact]
        public void TheDailySpinWalksTheChartAndAReachedPrizeIsCollected()
        {
            ZodiacMiniGame chart = StartOnTheStarChart();
            SpinnerBoardProgress board = Player.getActiveBoardProgress();
            Assert.Same(board, chart.SpinnerBoardProgress);
            Assert.Equal(700, board.getStaticData().getDatabaseID());
            Assert.Equal(0, board.getPosition());
            Assert.True(Server.hasDailySpin());

            GameBonusSpin spin = Server.bonusSpin(700, 0);
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Validate(spin));
            long steps = Server.commandReward(spin).Where(r => r.getDatabaseID() == GameServerState.SpinnerStepID()).Sum(r => r.getCount());
            Server.commandExecute(spin);
            Assert.True(steps >= 3);
            Assert.Equal(System.Math.Min(steps, 11), board.getPosition());
            Assert.False(Server.hasDailySpin());

            // The third square (slot 2; prize locations count from 1) holds 200 coins.
            long coins = Player.getInventory().count(GameServerStateBase.CoinsID());
            Execute(Server.bonusCollect(700, 2, 1, 0, 16, 16, false));
            Assert.Equal(coins + 200, Player.getInventory().count(GameServerStateBase.CoinsID()));
            Assert.Equal(2, board.getLastCollected());
        }

        /// <summary>
        /// The new board lasts until the end of its active time window, so the chart's menu
        /// counts down to it and offers no buyout by itself.
        /// </summary>
        [Fact]
        public void TheNewBoardRunsUntilItsWindowEndsWithoutABuyout()
        {
            StartOnTheStarChart();
            GameStart.Frames(10);

            SpinnerBoardProgress board = Player.getActiveBoardProgress();
            Assert.Equal(board.getStaticData().getBoardTimer(Server.getTime()).endTime(), board.getBoardExpiry());
            Assert.True(board.getBoardExpiry().isAfter(Server.getTime()));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ZodiacStarChartMenuScript>());
            Assert.Null(UnityEngine.Object.FindObjectOfType<ZodiacBoardBuyoutConfirmation>());
        }

        /// <summary>
        /// The daily spin comes once a day; a paid spin spends a Star Spin and is refused without
        /// one; a prize already collected is not paid twice; a board the player does not hold
        /// takes no spin.
        /// </summary>
        [Theory]
        [InlineData("second daily spin", ServerCommand.ValidationCode.TIMER_DELAYED)]
        [InlineData("paid spin without Star Spin", ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)]
        [InlineData("prize collected twice", ServerCommand.ValidationCode.NO_ITEMS_FOUND)]
        [InlineData("board not held", ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE)]
        public void StarChartCommandsRefuse(string situation, ServerCommand.ValidationCode expected)
        {
            StartOnTheStarChart();
            ServerCommand command = Server.bonusSpin(situation == "board not held" ? 701 : 700, 0);
            if (situation != "board not held")
            {
                Execute(Server.bonusSpin(700, 0));
            }
            if (situation == "paid spin without Star Spin")
            {
                Execute(Server.bonusSpin(700, 1));
                Assert.Equal(0, Player.getInventory().count(Server.getStaticData().getPlayerStaticState().getSpinnerSpin().getDatabaseID()));
                command = Server.bonusSpin(700, 1);
            }
            if (situation == "prize collected twice")
            {
                Execute(Server.bonusCollect(700, 2, 1, 0, 16, 16, false));
                command = Server.bonusCollect(700, 2, 1, 0, 16, 16, false);
            }
            Assert.Equal(expected, Validate(command));
        }
    }
}
