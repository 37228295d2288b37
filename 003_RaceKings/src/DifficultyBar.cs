/*
 * Shows a difficulty level as a row of pips and a localised label. SetDifficulty lights the first
 * N pips, where N is the enum's integer value, and skips redrawing when the same level is set
 * again. AutoCalculateAndSetDifficulty feeds it the level computed by LadderDifficulty.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultyBar : MonoBehaviour
{
	[SerializeField]
	private Color ActivePipColour = Color.white;

	[SerializeField]
	private Color DarkenedPipColour = new Color(1f, 1f, 1f, 0.13f);

	[SerializeField]
	private Text DifficultyText;

	[SerializeField]
	private Image[] Pips;

	private bool Initialised;

	private eDifficulty PreviousDifficulty;

	public void SetDifficulty(eDifficulty difficulty)
	{
		// Initialised forces the first call to draw even when the level equals the field's
		// default.
		if (Initialised && difficulty == PreviousDifficulty)
		{
			return;
		}
		int num = (int)difficulty;
		for (int i = 0; i < Pips.Length; i++)
		{
			if ((int)difficulty == 0)
			{
				Pips[i].color = DarkenedPipColour;
			}
			else
			{
				// Example: level 3 with five pips lights indices 0 to 2 and darkens 3 and 4.
				Pips[i].color = ((i <= num - 1) ? ActivePipColour : DarkenedPipColour);
			}
		}
		// Level 0 shows no label; other levels look up a key built from the upper-cased enum name.
		DifficultyText.text = (((int)difficulty == 0) ? string.Empty : Language.Get("TEXT_DIFFICULTY_" + difficulty.ToString().ToUpper()));
		Initialised = true;
		PreviousDifficulty = difficulty;
	}

	public void AutoCalculateAndSetDifficulty()
	{
		SetDifficulty(SimpleSingleton<LadderDifficulty>.Instance.CalculateDifficulty());
	}
}
