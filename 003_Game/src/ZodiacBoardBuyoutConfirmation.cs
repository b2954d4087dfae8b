/*
 * Builds the confirmation for buying out a zodiac board with diamonds. Init prices collecting the
 * prize on the board's last square (boardLength - 1) and wraps that in a buy-missing command with
 * its best offer. It then fills the localized text with the prize's name and the count of the
 * first cost entry. Command exposes that buy-missing command to whoever handles the confirmation.
 */
using System.Text.RegularExpressions;
using Game;
using Game.Shared.Command;

public class ZodiacBoardBuyoutConfirmation : ConfirmationScript
{
    public UI2DSprite sporeSprite;

    private GameDiamondsBuyMissing command;
    public GameDiamondsBuyMissing Command { get { return command; } }

    public void Init(SpinnerBoardStatic spinnerBoard)
    {
        var commandBonusCollect = GameServerState.Instance.bonusCollect(spinnerBoard.getDatabaseID(), spinnerBoard.boardLength - 1, 0, 0, -1, -1, false);
        GameServerState.Instance.applyOffer(commandBonusCollect, GameServerState.Instance.findBestOffer(commandBonusCollect));

        command = GameServerState.Instance.diamondBuyMissing(commandBonusCollect);
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command));

        var grandPrize = spinnerBoard.locationPrize(spinnerBoard.boardLength - 1);

        string confirmationText = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_ZODIAC_BOARD_BUYOUT");
        confirmationText = Regex.Replace(confirmationText, "{MONSTER_NAME}", grandPrize != null ? SOLVEDEXLocalization.Instance.getString(grandPrize.getStaticData().getName()) : "");
        confirmationText = Regex.Replace(confirmationText, "{DIAMOND_COUNT}", GameServerState.Instance.commandCost(command)[0].getCount().ToString());

        Init(confirmationText);
        // The egg sprite is set only when the grand prize is a monster; otherwise the sprite keeps
        // its previous value.
        if (grandPrize != null && grandPrize.getStaticData() is MonsterStatic) sporeSprite.sprite2D = (grandPrize.getStaticData() as MonsterStatic).Egg;
    }
}
