using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Job 18: star charts, with the calls ZodiacMiniGame and ZodiacStarChartMenuScript make
    /// (bonusNewBoard, bonusSpin, bonusCollect). A new board comes only from the game server's
    /// answer (ResponseBonusNewBoard); offline the request goes out and no board arrives, so the
    /// board here is the answer the server would give, processed as the client processes it.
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

        static SpinnerBoardProgress ReceiveBoard()
        {
            Execute(Server.bonusNewBoard(0));
            Assert.Null(Player.getActiveBoardProgress());
            Assert.True(Server.hasDailySpin());
            Server.commandExecute(new ResponseBonusNewBoard(Server.getTime(), new SpinnerBoardProgress(new RNG(), 700)));
            return Player.getActiveBoardProgress();
        }

        [Fact]
        public void TheDailySpinWalksTheChartAndAReachedPrizeIsCollected()
        {
            GameStart.Boot();
            SpinnerBoardProgress board = ReceiveBoard();
            Assert.Equal(700, board.getStaticData().getDatabaseID());
            Assert.Equal(0, board.getPosition());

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
        /// The daily spin comes once a day; a paid spin spends a Star Spin and is refused without
        /// one; a prize already collected is not paid twice; no board, no spin.
        /// </summary>
        [Theory]
        [InlineData("second daily spin", ServerCommand.ValidationCode.TIMER_DELAYED)]
        [InlineData("paid spin without Star Spin", ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)]
        [InlineData("prize collected twice", ServerCommand.ValidationCode.NO_ITEMS_FOUND)]
        [InlineData("no board", ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE)]
        public void StarChartCommandsRefuse(string situation, ServerCommand.ValidationCode expected)
        {
            GameStart.Boot();
            ServerCommand command = Server.bonusSpin(700, 0);
            if (situation != "no board")
            {
                ReceiveBoard();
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
