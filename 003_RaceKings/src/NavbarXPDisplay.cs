/*
 * Mirrors the player profile's level and XP in a navbar label and fill bar by polling the profile
 * every frame. Awake takes a snapshot of the level and XP. Update compares the profile with that
 * snapshot, starts either a level-up sequence or a plain fill animation, and then refreshes the
 * snapshot. Both animations run through CoroutineHelper and share currentBarPercentage, the bar's
 * last target value.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;

public class NavbarXPDisplay : MonoBehaviour
{
	[SerializeField] private Text Level;
	[SerializeField] private Image XPBarFill;

	private PlayerProfile profile;

	private int lastKnownTotalXP;
	private int lastKnownLevel;
	
	private float currentBarPercentage; // store this to interrupt the level up animation if the player levels up faster than our animations can keep up

	private Coroutine levelUpCoroutine;
	private Coroutine fillCoroutine;
	
	private void Awake()
	{
		profile = ProfileManager.PlayerProfile;

		lastKnownTotalXP = profile.TotalXP;
		lastKnownLevel = profile.Level;

		Level.text = lastKnownLevel.ToString();
		
		currentBarPercentage = PercentageToNextLevel(lastKnownTotalXP, profile.InitialXPThisLevel, profile.TotalXPForNextLevel);
		SetBarPercentage(currentBarPercentage);
	}

	private void Update()
	{
		if (profile.Level < lastKnownLevel) // Account was reset while game is running; show the new level.
		{
			Level.text = profile.Level.ToString();
		}

		// A level rise takes precedence over an XP change in the same frame, and any running
		// level-up sequence restarts from currentBarPercentage.
		if (profile.Level > lastKnownLevel)
		{
			if (levelUpCoroutine != null)
			{
				CoroutineHelper.StopCoroutine(levelUpCoroutine);
			}
			levelUpCoroutine = CoroutineHelper.StartCoroutine(LevelUp());
		}
		else if (profile.TotalXP != lastKnownTotalXP) // Has the XP amount has changed?
		{
			if (fillCoroutine != null)
			{
				CoroutineHelper.StopCoroutine(fillCoroutine);
			}

			float newPercentage = PercentageToNextLevel(profile.TotalXP, profile.InitialXPThisLevel, profile.TotalXPForNextLevel);
			
			fillCoroutine = CoroutineHelper.StartCoroutine(FillBar(currentBarPercentage, newPercentage));
			// Stored as the target at once, so the next change animates from where this one ends
			// rather than from the bar's on-screen value.
			currentBarPercentage = newPercentage;
		}

		lastKnownLevel = profile.Level;
		lastKnownTotalXP = profile.TotalXP;
	}

	private IEnumerator LevelUp()
	{
		yield return CoroutineHelper.StartCoroutine(FillBar(currentBarPercentage, 1f));

		yield return new WaitForSeconds(0.25f);

		Level.text = profile.Level.ToString();
		
		yield return new WaitForSeconds(1f);

		// Drains the bar in 0.25s, then fills it to the progress within the new level.
		yield return CoroutineHelper.StartCoroutine(FillBar(1f, 0f, 0.25f));

		currentBarPercentage = PercentageToNextLevel(profile.TotalXP, profile.InitialXPThisLevel, profile.TotalXPForNextLevel);
		
		yield return CoroutineHelper.StartCoroutine(FillBar(0f, currentBarPercentage));

		levelUpCoroutine = null;
	}
	
	private IEnumerator FillBar(float fromPercentage, float toPercentage, float duration = 0.75f)
	{
		float time = 0f;
		while (time < duration)
		{
			float progress = time / duration;

			SetBarPercentage(Mathf.Lerp(fromPercentage, toPercentage, EasingFunctions.CubicEaseOut(progress)));

			time += Time.unscaledDeltaTime;
			yield return null;
		}
		SetBarPercentage(toPercentage);
		
		fillCoroutine = null;
	}
	
	private void SetBarPercentage(float percentage)
	{		
		XPBarFill.fillAmount = percentage;
	}
	
	private float PercentageToNextLevel(float totalXP, float initialXPThisLevel, float totalXPForNextLevel)
	{
		// Fraction of the current level's XP range already earned: with a total of 150, a level
		// start of 100 and the next level at 200, this gives 0.5.
		return (totalXP - initialXPThisLevel) / (totalXPForNextLevel - initialXPThisLevel);
	}
}
