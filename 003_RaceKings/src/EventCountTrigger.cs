/*
 * Fires OnTrigger when Increment is called EventCount times within MaxDuration seconds, then
 * starts counting afresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventCountTrigger : MonoBehaviour
{
	[SerializeField] UnityEvent OnTrigger;
	[SerializeField] int EventCount = 3;
	[SerializeField] float MaxDuration = 1.0f;
	
	List<float> EventTimes = new List<float>();

	public void Increment ()
	{
		float now = Time.time;
		float cutoff = now - MaxDuration;

		// Times are appended in call order, so the oldest are at the front and can be dropped from
		// there.
		while (EventTimes.Count > 0 && EventTimes[0] < cutoff) {
			EventTimes.RemoveAt(0);
		}

		EventTimes.Add(Time.time);

		if (EventTimes.Count >= EventCount) {
			OnTrigger.Invoke();
			EventTimes.Clear();
		}
	}
}
