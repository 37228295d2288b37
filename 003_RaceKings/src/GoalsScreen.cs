// The goals screen (ScreenType.GoalsScreen; the navbar's store button is available on it).
public class GoalsScreen : UIScreen
{
}

// A prize on the goals screen's lists (a prefab the leaderboard and team prize lists place).
public class GoalsScreenPrizeItem : UnityEngine.MonoBehaviour
{
}
