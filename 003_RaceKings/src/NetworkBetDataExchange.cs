/// <summary>
/// Mutable result holders filled by the betting coroutines, which cannot return values directly.
/// </summary>
public class StartBettingResults
{
    public eOpponentDecision Result;
}

public class OpponentBetActionResult
{
    public eOpponentBetAction Action;
    public int Amount;
}
