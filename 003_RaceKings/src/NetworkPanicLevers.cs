using System.Collections.Generic;

public class NetworkPanicLevers
{
    /// <summary>
    /// Zero by default, so AI matchmaking stays off unless this is raised.
    /// </summary>
    public float ChanceOfAIMatchmake = 0.0f;

    //Allow these defaults to be set to fast via copy/paste from GameConfigs
    public int RTWriteIntervalMs = 100;

    public Dictionary<string, bool> ForceAIEvents = new Dictionary<string, bool>();

    public float EntireLeaderboardRequeryThreshold = 300f;   //wait this many seconds until we will run another fresh EntireLeaderboard query
    public float AroundMeLeaderboardRequeryThreshold = 10f;  //wait this many seconds until we will re-run CurrentEventAroundMe query
    /// <summary>
    /// Seconds, like the two requery thresholds above.
    /// </summary>
    public float EventPrizeRequeryThreshold = 60f;

    //These two panic levers control when to close new child teams (and stop recruiting)
    public int OpenTeamsAtLevel = 3;
    public int OpenTeamsAtStage = 1;
}
