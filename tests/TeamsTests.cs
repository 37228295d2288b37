using System.Collections.Generic;
using Xunit;

public partial class TeamsTests
{
    [Fact]
    public void PlayerRanksOrderByRankThenStage()
    {
        var rank = new PlayerRank { Rank = 4, Stage = 2 };

        Assert.True(rank.Equals(4, 2));
        Assert.True(rank.GreaterThan(4, 1));
        Assert.True(rank.GreaterThan(3, 3));
        Assert.False(rank.GreaterThan(4, 2));
        Assert.True(rank.LessThan(4, 3));
        Assert.True(rank.LessThan(5, 1));
        Assert.False(rank.LessThan(3, 3));
    }

    [Fact]
    public void TheTopStageWithAllPrizesCountsAsRaceKing()
    {
        var top = new PlayerRank { Rank = 9, Stage = 3, PrizesCollected = new List<bool> { true, true } };
        Assert.Equal(10, top.RankToRaceKing());
        Assert.Equal(1, top.StageToRaceKing());

        top.PrizesCollected[1] = false;
        Assert.Equal(9, top.RankToRaceKing());
        Assert.Equal(3, top.StageToRaceKing());
    }
}
