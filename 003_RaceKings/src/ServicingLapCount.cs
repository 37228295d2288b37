/*
 * Lap-count panel that turns a servicing level, a fraction of maximum durability, into laps
 * remaining and shows it as upper-case localised text. The servicing screen updates it through
 * UpdateInfo, and Refresh recomputes it on its own from the active car's durability.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServicingLapCount : MonoBehaviour, IServicingPanel, IRefreshable
{
    // Editor variables ================================================================================================

    [UnityEngine.Serialization.FormerlySerializedAs("m_lapCount")]
    [SerializeField]
    Text LapCount;
    [SerializeField]
    string LocalisationKey = "TEXT_SERVICING_LAPCOUNT_NUMBER";

	// Interface =======================================================================================================

    void DoUpdate(Car car, float servicingLevel)
    {
        // Laps are the level scaled by the car's maximum durability and rounded; e.g. 0.4 with a
        // maximum of 12 gives 4.8, shown as 5.
        int lapsRemaining = Mathf.RoundToInt(servicingLevel * car.CarInstance.Status.MaxDurability);
        if (LapCount)
        {
			LapCount.text = Language.Format(LocalisationKey, lapsRemaining).ToUpper();
        }
    }

    public void UpdateInfo(ServicingScreen servicingScreen, Car car, float servicingLevel)
    {
        DoUpdate(car, servicingLevel);
    }

    // interface IRefreshable ------------------------------------------------------------------------------------------

    public void Refresh()
    {
        var car = ProfileManager.PlayerProfile.GetActiveCar();
        // The float casts avoid integer division, which would turn 6 of 12 into 0 instead of 0.5.
        float fServiceLevel = (float)car.CarInstance.Status.Durability / (float)car.CarInstance.Status.MaxDurability;
        DoUpdate(car, fServiceLevel);
    }
}
