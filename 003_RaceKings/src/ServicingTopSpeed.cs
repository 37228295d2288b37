/*
 * Shows a servicing panel's top speed from the servicing level. The level maps to a factor from
 * 0.7 to 1.0 that scales a fixed 155, and the rest of the 155 is shown as the delta.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ServicingTopSpeed : MonoBehaviour, IServicingPanel
{
	[SerializeField]
	[FormerlySerializedAs("m_topSpeedNumber")]
	private Text TopSpeedNumber;

	[SerializeField]
	[FormerlySerializedAs("m_topSpeedArrow")]
	private Image TopSpeedArrow;

	[FormerlySerializedAs("m_topSpeedDelta")]
	[SerializeField]
	private Text TopSpeedDelta;

	public void UpdateInfo(ServicingScreen servicingScreen, Car car, float servicingLevel)
	{
		// Example: level 0.5 gives 0.85, so the number is 132 (131.75 rounded) and the delta is 23
		// (23.25 rounded). The level is not clamped.
		float num = 0.7f + 0.3f * servicingLevel;
		if ((bool)(Object)TopSpeedNumber)
		{
			TopSpeedNumber.text = Language.Format("TEXT_SERVICING_TOPSPEED_NUMBER", Mathf.RoundToInt(155f * num));
		}
		if ((bool)(Object)TopSpeedDelta)
		{
			TopSpeedDelta.text = Language.Format("TEXT_SERVICING_TOPSPEED_DELTA", Mathf.RoundToInt(155f * (1f - num)));
		}
	}
}
