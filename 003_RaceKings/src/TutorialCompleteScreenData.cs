/// <summary>
/// Screen data holding one float skill value, which ToString prints.
/// </summary>
public class TutorialCompleteScreenData : UIScreenData
{
	public float FTUEInitialSkill;

	public override string ToString()
	{
		return "FTUEInitialSkill = " + FTUEInitialSkill;
	}
}
