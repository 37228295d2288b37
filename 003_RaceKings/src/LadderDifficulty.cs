using UnityEngine;

public class LadderDifficulty : SimpleSingleton<LadderDifficulty>
{
	private const string DifficultyStoreKey = "LastCampaignDifficulty";		// A key used to store the last difficulty the player completed the campaign on
	private const string DifficultNameKey = "LastCampaignName";				// A key used to store the name of the last campaign the player completed
	private DifficultyValues Difficulties;
	
	/// <summary>
	/// Stored in PlayerPrefs as the enum name string.
	/// </summary>
	public eDifficulty LastDifficulty
	{
		get {
			eDifficulty result = eDifficulty.NotAvailable;
			string lastDifficulty = PlayerPrefs.GetString(DifficultyStoreKey, string.Empty);
			EnumUtils.TryParse(lastDifficulty, out result);
			return result;
		}
		set {
			PlayerPrefs.SetString(DifficultyStoreKey, value.ToString());
		}
	} 
	
	public string LastCampaign
	{
		get { return PlayerPrefs.GetString(DifficultNameKey, string.Empty); }
		set { PlayerPrefs.SetString(DifficultNameKey, value); }
	} 
	
	/// <summary>
	/// Returns NotAvailable unless there is an active car, a next ladder race, and the car's class
	/// equals the first restriction. A forced difficulty on the race takes priority over the rating
	/// calculation.
	/// </summary>
	public eDifficulty CalculateDifficulty()
	{
		// get the current car
		Car car = ProfileManager.PlayerProfile.GetActiveCar();
		if (car == null || car.CarInstance == null)
		{
			return eDifficulty.NotAvailable;
		}
		
		// get the vehicle class (e.g. Advanced)
		string playerClass = CarPerformanceParams.VisibleClass(car.CarInstance);
		
		// get the current challenge
		LadderRaceEvent challengeInfo = RaceEventManager.CurrentLadderRaceEvent;
		
		// if it's null, just exit here
		if (challengeInfo == null || challengeInfo.GetNextLadderRace() == null)
		{
			return eDifficulty.NotAvailable;
		}
		
		if (car == null)
		{
			return eDifficulty.NotAvailable;
		}
		
		// check that the car's class is valid for the challenge
		if (challengeInfo.Restrictions.Count == 0 || playerClass != challengeInfo.Restrictions[0].Condition1)
		{
			return eDifficulty.NotAvailable;
		}

		float aiRating = challengeInfo.GetNextLadderRace().AITargetTime;
		if (challengeInfo.GetNextLadderRace().ForcedDifficulty != eDifficulty.NotAvailable)
			return challengeInfo.GetNextLadderRace().ForcedDifficulty;
		
		float playerEdgePerfectRating = SessionManager.Instance.EdgePerfectRating;
		string aiClass = challengeInfo.Restrictions[0].Condition1;
		// get the player score and difficulty level
		return CalculateDifficulty(playerEdgePerfectRating, aiRating, playerClass, aiClass);
	}
	
	/// <summary>
	/// Thresholds are loaded from Resources on first use and kept after that.
	/// </summary>
	public eDifficulty CalculateDifficulty(float playerRating, float aiRating, string playerClass, string aiClass)
	{
		if (Difficulties == null)
		{
			Difficulties = Resources.Load<DifficultyValues>("AILadder/DifficultyValues");
		}
		eDifficulty diff = eDifficulty.NotAvailable;
		
		// check that the car's class is valid for the opponent
		if (playerClass != aiClass)
		{
			return diff;
		}
		
		// make sure we don't get a classic DIV/0
		if (playerRating <= 0 || aiRating <= 0)
		{
			return diff;
		}
		
		// A lower ratio means harder. For example, AI 101 against player 100 gives 1.01: Hard with
		// the default thresholds.
		float ratingFactor = aiRating / playerRating;
		
		// The checks ascend, so each band only works if Extreme <= Hard <= Medium.
		if (ratingFactor <= Difficulties.Extreme)
			diff = eDifficulty.Extreme;
		else if (ratingFactor <= Difficulties.Hard)
			diff = eDifficulty.Hard;
		else if (ratingFactor <= Difficulties.Medium)
			diff = eDifficulty.Medium;
		else
			diff = eDifficulty.Easy;
		
		return diff;
	}
}
