using Game;
using Game.Shared;
using Game.Shared.Command;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Star charts. A player who finished the tutorial and has a daily spin starts on the
    /// star chart; ZodiacMiniGame asks for a board there (bonusNewBoard, answered offline by the
    /// game itself), shows it and opens the star chart menu, whose roll button spins and hands the
    /// loot to the dice roller; the dice that land on steps walk the chart.
    /// </summary>
    [Collection("Engine")]
    public class AdventureStarChartTests
    {
        static GameServerState Server { get { return GameServerState.Instance; } }
        static PlayerState Player { get { return GameServerState.Instance.getActivePlayer(); } }

        static string run;

        /// <summary>
        /// A player who has finished the tutorial (it ends once the island is up) starts the next
        /// run on the star chart; again, the run started last starts once more.
        /// </summary>
        static ZodiacMiniGame StartOnTheStarChart(bool again = false)
        {
            if (!again)
            {
                run = GameStart.Boot();
                Assert.True(UnityEngine.Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<Grid>().GridEntitiesLoaded, 600), "the island's entities did not load");
                GameStart.Frames(10);
            }
            GameStart.Boot(run, atStart: true);
            GameStart.Frames(5);
            return UnityEngine.Object.FindObjectOfType<ZodiacMiniGame>();
        }

        [Fact]
        public void TheDailySpinRollsTheDiceAndWalksTheChart()
        {
            ZodiacMiniGame chart = StartOnTheStarChart();
            SpinnerBoardProgress board = Player.getActiveBoardProgress();
            Assert.Same(board, chart.SpinnerBoardProgress);
            Assert.Equal(700, board.getStaticData().getDatabaseID());
            Assert.Equal(0, board.getPosition());
            Assert.True(Server.hasDailySpin());
            ZodiacStarChart starChart = chart.zodiacStarChart;
            Assert.Equal(starChart.steps[0].position, starChart.token.position);

            // The context bar's roll button.
            ZodiacStarChartMenuScript menu = UIManager.Instance.FindActiveMenuOfType<ZodiacStarChartMenuScript>();
            Production.Press("ContextButton_Zodiac_RollDice");
            Assert.False(Server.hasDailySpin());
            int position = board.getPosition();
            Assert.True(position >= 3);
            ZodiacDie[] dice = menu.diceRoller.GetComponentsInChildren<ZodiacDie>();
            Assert.NotEmpty(dice);

            // The dice's roll animations land them and their collect animations open them.
            GameStart.Frames(60);
            Assert.Equal(starChart.steps[position].position, starChart.token.position);

            // The token passed the prize on the third square: the player goes to the star island to place it.
            GameStart.Frames(120);
            Assert.Equal(Server.getStaticData().getPlayerStaticState().getZodiacIsland().getDatabaseID(), GameStateManager.Instance.GetCurrentIsland().getDatabaseID());
            // The prize is shown there while it is placed on the island's second grid (a prize that is
            // not a monster shows as the chart's placeholder monster); the context bar's confirm places it.
            Grid grid = UnityEngine.Object.FindObjectOfType<Grid>();
            UIGameEntity prize = grid.MovingEntity.GetComponent<UIGameEntity>();
            Assert.Equal("Mossback", prize.EntityStatic.getName());
            int island = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();
            Production.Press("ContextButton_Confirm");
            Assert.Contains(Server.getIslandItems(island), e => e.getEntityDatabaseID() == Production.Mossback);
        }

        /// <summary>
        /// The chart shows the active board, one with a window still open.
        /// </summary>
        static void ShowsANewBoard(ZodiacMiniGame chart)
        {
            Assert.True(UnityEngine.Engine.RunUntil(() => chart.SpinnerBoardProgress.getBoardExpiry().isAfter(Server.getTime()), 100), "the ended board is still shown");
            Assert.Same(Player.getActiveBoardProgress(), chart.SpinnerBoardProgress);
            Assert.Equal(0, chart.SpinnerBoardProgress.getPosition());
        }

        /// <summary>
        /// The new board lasts until the end of its active time window, so the chart's menu
        /// counts down to it and offers no buyout by itself. Once the window has ended, the
        /// context bar's next chart offers the buyout: its confirm buys the missing steps with
        /// diamonds and the grand prize is placed on the star island; the next start shows the
        /// next board.
        /// </summary>
        [Fact]
        public void TheNewBoardRunsUntilItsWindowEndsThenIsBoughtOut()
        {
            StartOnTheStarChart();
            GameStart.Frames(10);

            SpinnerBoardProgress board = Player.getActiveBoardProgress();
            Assert.Equal(board.getStaticData().getBoardTimer(Server.getTime()).endTime(), board.getBoardExpiry());
            Assert.True(board.getBoardExpiry().isAfter(Server.getTime()));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ZodiacStarChartMenuScript>());
            Assert.Null(UnityEngine.Object.FindObjectOfType<ZodiacBoardBuyoutConfirmation>());

            Player.cheatTime += (int)Server.getTime().elapsedSeconds(board.getBoardExpiry()) + 1;
            GameStart.Frames(2);
            long diamonds = Production.Count(Production.Diamonds);
            Production.Press("ContextButton_Zodiac_NextChart");
            ZodiacBoardBuyoutConfirmation buyout = UnityEngine.Object.FindObjectOfType<ZodiacBoardBuyoutConfirmation>();
            long price = Server.commandCost(buyout.Command)[0].getCount();
            Assert.True(price > 0);
            Social.Click(buyout, "Confirm");
            Assert.True(UnityEngine.Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<Grid>() != null && UnityEngine.Object.FindObjectOfType<Grid>().MovingEntity != null, 600), "the prize is not placed");
            Production.Press("ContextButton_Confirm");

            Assert.Equal(diamonds - price, Production.Count(Production.Diamonds));
            Assert.Equal(board.getStaticData().boardLength - 1, board.getLastCollected());
            ShowsANewBoard(StartOnTheStarChart(again: true));
        }

        /// <summary>
        /// Once the board's window has ended its buyout shows by itself; a player who declines it
        /// and then the skip keeps the ended board, until the context bar's next chart offers the
        /// buyout again: declined, the skip's confirm brings the next board.
        /// </summary>
        [Fact]
        public void AnEndedBoardIsSkipped()
        {
            ZodiacMiniGame chart = StartOnTheStarChart();
            SpinnerBoardProgress board = Player.getActiveBoardProgress();
            Player.cheatTime += (int)Server.getTime().elapsedSeconds(board.getBoardExpiry()) + 1;
            GameStart.Frames(2);
            Social.Click(UIManager.Instance.TopMenu().GetComponent<ZodiacBoardBuyoutConfirmation>(), "Cancel");
            Social.Click(UIManager.Instance.TopMenu().GetComponent<ConfirmationScript>(), "Cancel");
            GameStart.Frames(2);
            Assert.Same(board, chart.SpinnerBoardProgress);
            Production.Press("ContextButton_Zodiac_NextChart");
            Social.Click(UIManager.Instance.TopMenu().GetComponent<ZodiacBoardBuyoutConfirmation>(), "Cancel");
            Social.Click(UIManager.Instance.TopMenu().GetComponent<ConfirmationScript>(), "Confirm");
            ShowsANewBoard(chart);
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
                Production.Execute(Server.bonusSpin(700, 0));
            }
            if (situation == "paid spin without Star Spin")
            {
                Production.Execute(Server.bonusSpin(700, 1));
                Assert.Equal(0, Player.getInventory().count(Server.getStaticData().getPlayerStaticState().getSpinnerSpin().getDatabaseID()));
                command = Server.bonusSpin(700, 1);
            }
            if (situation == "prize collected twice")
            {
                Production.Execute(Server.bonusCollect(700, 2, 1, 0, 16, 16, false));
                command = Server.bonusCollect(700, 2, 1, 0, 16, 16, false);
            }
            Assert.Equal(expected, Production.Offer(command));
        }
    }
}
