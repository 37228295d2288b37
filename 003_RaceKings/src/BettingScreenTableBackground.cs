using UnityEngine;

public class BettingScreenTableBackground : MonoBehaviour
{
    /// <summary>
    /// Row positions within each column. Both columns need at least three cells for every row to
    /// light.
    /// </summary>
    private const int RaceTimeIndex = 0;
    private const int AverageCornerIndex = 1;
    private const int EdgeBoostIndex = 2;

    [SerializeField]
    private BettingScreenCellColumn PlayerColumn;

    [SerializeField]
    private BettingScreenCellColumn OpponentColumn;

    public enum eSide
    {
        None,
        Player,
        Opponent
    }

    /// <summary>
    /// Clear all the stars that highlight the most important parts of the turn.
    /// </summary>
    public void ResetAll()
    {
        this.PlayerColumn.Reset();
        this.OpponentColumn.Reset();
    }

    /// <summary>
    /// Light up the stars in the given side, indicating which one has the fastest race time.
    /// </summary>
    public void SetRaceTimeSide(eSide sideToLight)
    {
        this.SetCells(sideToLight, RaceTimeIndex);
    }

    /// <summary>
    /// Light up the stars in the given side, indicating which one has the highest average corner speed.
    /// </summary>
    public void SetCornerAverageSide(eSide sideToLight)
    {
        this.SetCells(sideToLight, AverageCornerIndex);
    }

    /// <summary>
    /// Light up the stars in the given side, indicating which one has the largest edge boost.
    /// </summary>
    public void SetEdgeBoostSide(eSide sideToLight)
    {
        this.SetCells(sideToLight, EdgeBoostIndex);
    }

    /// <summary>
    /// Lights the row only on the chosen side and switches the other side off. None clears both. An
    /// index past a column's cell count is logged and that column is left untouched.
    /// </summary>
    private void SetCells(eSide sideToLight, int cellIndex)
    {
        if (cellIndex < this.PlayerColumn.Cells.Count)
            this.PlayerColumn.Cells[cellIndex].Enable(sideToLight == eSide.Player);
        else
            Debug.LogError(Topic.UI, "Betting screen indices are larger than the array.");
        if (cellIndex < this.OpponentColumn.Cells.Count)
            this.OpponentColumn.Cells[cellIndex].Enable(sideToLight == eSide.Opponent);
        else
            Debug.LogError(Topic.UI, "Betting screen indices are larger than the array.");
    }
}
