/*
 * Performance panel that shows the servicing level as a rounded percentage and on a slider.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServicingPerformance : MonoBehaviour, IServicingPanel 
{
    [SerializeField][UnityEngine.Serialization.FormerlySerializedAs("m_performanceNumber")] 
    Text PerformanceNumber;

    [SerializeField][UnityEngine.Serialization.FormerlySerializedAs("m_performanceSlider")] 
    Slider PerformanceSlider;   
	
    public void UpdateInfo(ServicingScreen servicingScreen, Car car, float servicingLevel)
    {
        if (PerformanceNumber)
        {
            // E.g. a level of 0.734 shows 73 in the localised text, while the slider below gets
            // the raw 0.734.
            PerformanceNumber.text =  Language.Format("TEXT_SERVICING_PERFORMANCE_NUMBER", Mathf.RoundToInt((100f) * servicingLevel));
        }

        if (PerformanceSlider)
        {
            PerformanceSlider.value = servicingLevel;
        }
    }

}
