/*
 * Hides the first-race object and shows the second-race object only once the profile records the
 * first race as played.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroScreen : UIScreen
{
    [SerializeField] private GameObject FirstRace;
    [SerializeField] private GameObject SecondRace;

    protected override void Start()
    {
        base.Start();

        bool bPlayedRaceOne = ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace);
        FirstRace.SetActive(false);
        SecondRace.SetActive(bPlayedRaceOne);
    }
}
