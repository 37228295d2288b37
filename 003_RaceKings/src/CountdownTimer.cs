/*
 * Counts a time down each frame after StartTimer and writes seconds and hundredths to an optional
 * Text. At zero it shows 00:00, stops and fires OnCompletion once. StopTimer halts it without
 * firing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CountdownTimer : MonoBehaviour
{
	[SerializeField] Text TimeDisplay;
	[SerializeField] UnityEvent OnCompletion;
	
	float RemainingTime;
	bool Running;

	public void StartTimer (float time)
	{
		RemainingTime = time;
		Running = true;
	}

	public void StopTimer ()
	{
		Running = false;
	}

	void Update ()
	{
		if (!Running) {
			return;
		}

		int intSeconds = Mathf.FloorToInt(RemainingTime);
		// Hundredths of a second: 12.345 gives intSeconds 12 and fracSeconds 34, shown as 12:34.
		int fracSeconds = Mathf.FloorToInt(100 * (RemainingTime - intSeconds));

		if (TimeDisplay) {
			TimeDisplay.text = string.Format(
				"{0:00}:{1:00}", intSeconds, fracSeconds);
		}

		RemainingTime -= Time.deltaTime;
		if (RemainingTime <= 0) {
			if (TimeDisplay) {
				TimeDisplay.text = "00:00";
			}
			// Cleared before invoking, so a completion handler can call StartTimer again.
			Running = false;
			OnCompletion.Invoke();
		}
	}
}
