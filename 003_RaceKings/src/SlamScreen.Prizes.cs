using System.Collections;

public partial class SlamScreen
{
	/// <summary>
	/// The server awards the slam's prizes by the player's final place; ask it for them and show the prize screen when there are some
	/// </summary>
	private IEnumerator AwardSlamPrizes()
	{
		bool prizesQueried = false;
		bool prizesAreAvailable = false;
		EventPrizeManager.PrizesToAward(delegate(bool prizesAvailable)
		{
			prizesQueried = true;
			prizesAreAvailable = prizesAvailable;
		});
		while (!prizesQueried)
		{
			yield return null;
		}
		if (!prizesAreAvailable)
		{
			yield break;
		}
		ScreenManager.NewScreen<EventPrizeScreen>();
		while (ScreenManager.TopScreen != this)
		{
			yield return null;
		}
	}
}
