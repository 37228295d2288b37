// The sound events the game posts to Fabric through AudioManager: each enum's type and value name the
// Fabric event ("UI_Select", "Music_BGM", ...).
public static class SFX
{
	public enum UI
	{
		Select,
		Back,
		Click,
		Purchase,
		MessageAppear,
		ScreenTransition,
		VaultNext,
		VaultOpen,
		TakePhoto,
		MatchMakeSucces,
		GoRace,
		Splash,
		FitUpgrade,
	}

	public enum Music
	{
		BGM,
		Race,
		WinSting,
		LoseSting,
	}

	public enum Car
	{
		Engine_Dry,
		Skid1,
		Handbrake,
		BackfireInitial,
		BackfirePost,
		Backfire,
		GearChange,
		Player_Car,
		Opponent_Car,
		Finishline,
		Red,
		Green,
	}

	public enum Stinger
	{
		FreeRespinEnd,
		EventEnd,
	}
}

public enum AudioFadeType
{
	In,
	Out,
}
