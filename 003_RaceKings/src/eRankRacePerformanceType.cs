/// <summary>
/// Lists race performance categories: start, entry, exit, drift and corner, with values 0 to 4.
/// </summary>
public enum eRankRacePerformanceType
{
    Start,
    Entry,
    Exit,
    Drift,
    Corner
}
