/*
 * Draws debug text for engine revs and drift accuracy, where accuracy is the absolute gap in
 * degrees between the actual and the perfect drift angle. UpdateDriftZoneAccuracy is called with
 * each frame's distance travelled. It keeps distance-weighted error sums for the current drift
 * zone and for all zones, then shows the instant, per-zone and overall averages.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDebugInfo : MonoBehaviour
{
    [SerializeField]
	private Text DebugRevs = null;
    [SerializeField]
    private Text PerfectPercentage = null;

    /// <summary>
    /// Set whenever a frame arrives outside a zone, so the per-zone sums restart on the first frame
    /// inside the next zone. The all-zone sums never reset.
    /// </summary>
    bool ResetNextZone;
    float ThisDriftZoneError;
    float DistanceTravelledInDriftZone;
    float TotalDriftZoneError;
    float DistanceTravelledInAllDriftZones;

	public void UpdateDebugRevs(bool enable, float revs)
	{
	    DebugRevs.gameObject.SetActive(enable);
	    if (enable)
	    {
	        DebugRevs.text = string.Format("{0} rpm", revs.ToString("N0").RichText("yellow"));
	    }
	}

    public void UpdateDriftZoneAccuracy(float actualDriftAngle, float perfectDriftAngle, float greatAngleStart, float greatToPerfectAngle, float perfectAngleEnd, float distanceTravelledThisFrame, DriftZone currentDriftZone = null)
    {
        float currentError = Mathf.Abs(actualDriftAngle - perfectDriftAngle);
        
        if (currentDriftZone != null)
        {
            if (ResetNextZone)
            {
                ThisDriftZoneError = 0.0f;
                DistanceTravelledInDriftZone = 0.0f;
                ResetNextZone = false;
            }

            // Weighting by distance makes short frames count less; e.g. 2° over 3 m then 4° over 1
            // m averages (6 + 4) / 4 = 2.5°.
            ThisDriftZoneError += (currentError * distanceTravelledThisFrame);
            TotalDriftZoneError += (currentError * distanceTravelledThisFrame);

            DistanceTravelledInDriftZone += distanceTravelledThisFrame;
            DistanceTravelledInAllDriftZones += distanceTravelledThisFrame;
        }
        else
        {
            ResetNextZone = true;
        }
        
        float currentZonePercentFromPerfect = ThisDriftZoneError / DistanceTravelledInDriftZone;
        float combinedPercentFromPerfect = TotalDriftZoneError / DistanceTravelledInAllDriftZones;

        // The sums keep accumulating while the panel is hidden; only the text update is skipped.
        if (isActiveAndEnabled)
        {
            PerfectPercentage.text = string.Format("Inst. Accuracy: {0}˚\nD.Z. Accuracy: {1}˚\nTotal Accuracy: {2}˚\n" + "(degrees from perfect)".RichText("#C0C0C0"),
                                                    currentError.ToString("F1"),
                                                    currentZonePercentFromPerfect.ToString("F1"),
                                                    combinedPercentFromPerfect.ToString("F1"));
        }
        
    }
}
