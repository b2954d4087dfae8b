using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The star chart board of the mini-game: a row of squares (steps) with a token that the dice move
/// forward. The board's rules and the player's progress come from the SpinnerBoardProgress; this
/// shows them and reports when the token reaches a prize square and the end of the board.
/// </summary>
public class ZodiacStarChart : MonoBehaviour
{
    public delegate void StarChartCompleteDelegate();
    public delegate void StarChartRewardCollectDelegate(int boardId, int slotId);

    /// <summary>
    /// Raised when the token arrives on the last square.
    /// </summary>
    public event StarChartCompleteDelegate StarChartComplete;

    /// <summary>
    /// Raised when the token arrives on a prize square whose prize is not collected yet.
    /// </summary>
    public event StarChartRewardCollectDelegate StarChartRewardCollect;

    public AudioClip chartCompleteSfx;

    // Square objects in board order; the token is placed on them.
    public List<Transform> steps = new List<Transform>();
    public Transform token;

    private Camera chartCamera;
    private Game.SpinnerBoardProgress progress;
    private int shownPosition;

    public Game.SpinnerBoardStatic StaticData
    {
        get { return progress.getStaticData(); }
    }

    /// <summary>
    /// The token stands on the last square.
    /// </summary>
    public bool ReachedEnd
    {
        get { return progress.getPosition() >= BoardLength() - 1; }
    }

    /// <summary>
    /// The prize on the last square has been collected, so the board is done.
    /// </summary>
    public bool IsComplete
    {
        get { return progress.getLastCollected() >= BoardLength() - 1; }
    }

    public void Init(Camera chartCamera, Game.SpinnerBoardProgress progress)
    {
        this.chartCamera = chartCamera;
        this.progress = progress;
        shownPosition = progress.getPosition();
        PlaceToken();
    }

    public int BoardLength()
    {
        return StaticData.boardLength;
    }

    /// <summary>
    /// The prize on square step, or null when it holds none.
    /// </summary>
    public Game.InventoryEntity RewardForStep(int step)
    {
        return StaticData.locationPrize(step);
    }

    /// <summary>
    /// Moves the shown token forward; it stops on the last square.
    /// </summary>
    public void TraversalStepForward(int numSpaces)
    {
        int from = shownPosition;
        shownPosition = Mathf.Min(shownPosition + numSpaces, BoardLength() - 1);
        PlaceToken();

        // The first uncollected prize passed or landed on is reported.
        for (int slot = Mathf.Max(from + 1, progress.getLastCollected() + 1); slot <= shownPosition; slot++)
        {
            if (RewardForStep(slot) != null)
            {
                if (StarChartRewardCollect != null)
                {
                    StarChartRewardCollect(StaticData.getDatabaseID(), slot);
                }
                break;
            }
        }

        if (shownPosition >= BoardLength() - 1 && from < BoardLength() - 1)
        {
            if (StarChartComplete != null)
            {
                StarChartComplete();
            }
        }
    }

    private void PlaceToken()
    {
        if (token != null && shownPosition >= 0 && shownPosition < steps.Count && steps[shownPosition] != null)
        {
            token.position = steps[shownPosition].position;
        }
    }
}
