/*
 * Countdown panel that shows the time left until the active car's service completes, as a slider
 * and an h:mm:ss label.
 */
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.UI;

public class ServicingCountdown : MonoBehaviour, IServicingPanel 
{
	// Editor variables ================================================================================================

    [SerializeField] Slider ProgressBar;
    [SerializeField] Text TimeDisplay;

	// Interface =======================================================================================================

    public void UpdateInfo(ServicingScreen servicingScreen, Car car, float servicingLevel)
    {
        // The timer comes from the profile's active car rather than the car argument; without an
        // active car the panel is left unchanged.
        var activeCar = ProfileManager.PlayerProfile.GetActiveCar();
        if (activeCar == null)
        {
            return;
        }

        // Seconds until completion, measured against the screen's last UTC time and clamped so a
        // finished service shows 0:00:00; e.g. 3725 seconds displays 1:02:05.
        var remainingServiceTime = activeCar.CarInstance.Timers.ServiceCompletionTime - servicingScreen.LastUTCNow;
        remainingServiceTime = System.Math.Max(0, remainingServiceTime);

        if (ProgressBar)
        {
            ProgressBar.value = servicingLevel;
        }

        var span = System.TimeSpan.FromSeconds(remainingServiceTime);
        if (TimeDisplay)
        {
            TimeDisplay.text = string.Format("{0}:{1:00}:{2:00}",
                span.Hours,
                span.Minutes,
                span.Seconds);
        }
    }
}
