/*
 * Frame-polling coroutines that watch network state through NetworkManager and report through a
 * GenericStatus, plus a combinator that runs two such coroutines and settles both statuses on the
 * first outcome. Each loop adds Time.deltaTime once per frame and yields null, so timeouts are
 * measured in scaled game time. The Ensure variants themselves set only Fail or Timeout, while the
 * wait variant sets Success or Timeout.
 */
using System;
using System.Collections;
using UnityEngine;

public static class Logic
{
	public static IEnumerator TimeoutEnsureNrtCoroutine(GenericStatus status, float timeout)
	{
		float timer = 0f;
		while (true)
		{
			// The connection is checked before time is added, so a lost link is reported as Fail
			// even on the frame when the timeout would expire.
			if (!NetworkManager.IsNrtConnected())
			{
				Debug.LogError("TimeoutEnsureNrtCoroutine() disconnected from the current RT session");
				status.Set(eGenericStatus.Fail);
				break;
			}
			timer += Time.deltaTime;
			if (timer >= timeout)
			{
				status.Set(eGenericStatus.Timeout);
				Debug.LogError(Topic.Network, "TimeoutEnsureNrtCoroutine() timeout occured after {0}s", new object[]
				{
					timeout
				});
				break;
			}
			yield return null;
		}
		yield break;
	}

	public static IEnumerator TimeoutEnsureRTCoroutine(GenericStatus status, float timeout)
	{
		float timer = 0f;
		while (true)
		{
			if (!NetworkManager.IsRTConnected())
			{
				Debug.LogError("TimeoutEnsureRTCoroutine() disconnected from the current RT session");
				status.Set(eGenericStatus.Fail);
				break;
			}
			timer += Time.deltaTime;
			if (timer >= timeout)
			{
				status.Set(eGenericStatus.Timeout);
				Debug.LogError(Topic.Network, "TimeoutEnsureRTCoroutine() timeout occured after {0}s", new object[]
				{
					timeout
				});
				break;
			}
			yield return null;
		}
		yield break;
	}

	public static IEnumerator TimeoutEnsureRivalCoroutine(GenericStatus status, float timeout)
	{
		float timer = 0f;
		while (true)
		{
			// Checks the session first, then the peer, so a lost session is logged with its own
			// message before the rival check runs.
			if (!NetworkManager.IsRTConnected())
			{
				Debug.LogError(Topic.Network, "TimeoutEnsureRivalCoroutine() disconnect from the current RT session: {0}", new object[]
				{
					NetworkManager.DebugRTSessionStatus()
				});
				status.Set(eGenericStatus.Fail);
				break;
			}
			if (!NetworkManager.IsRTConnectedToRival())
			{
				Debug.LogError(Topic.Network, "TimeoutEnsureRivalCoroutine() disconnect from our opponent in the current RT session: {0}", new object[]
				{
					NetworkManager.DebugRTSessionStatus()
				});
				status.Set(eGenericStatus.Fail);
				break;
			}
			timer += Time.deltaTime;
			if (timer >= timeout)
			{
				status.Set(eGenericStatus.Timeout);
				Debug.LogError("TimeoutEnsureRivalCoroutine() timeout occured after {0}s", new object[]
				{
					timeout
				});
				break;
			}
			yield return null;
		}
		yield break;
	}

	public static IEnumerator TimeoutWaitForRTRivalCoroutine(GenericStatus status, float timeout)
	{
		float timer = 0f;
		while (true)
		{
			// Checked before any time is added, so an already-connected rival succeeds on the
			// first step without yielding.
			if (NetworkManager.IsRTConnectedToRival())
			{
				status.Set(eGenericStatus.Success);
				break;
			}
			timer += Time.deltaTime;
			if (timer >= timeout)
			{
				status.Set(eGenericStatus.Timeout);
				Debug.LogError(Topic.Network, "TimeoutWaitForRTRivalCoroutine() timeout occured after {0}s", new object[]
				{
					timeout
				});
				break;
			}
			yield return null;
		}
		yield break;
	}

	public static IEnumerator OrCoroutine(MonoBehaviour host, GenericStatus status1, IEnumerator coroutine1, GenericStatus status2, IEnumerator coroutine2)
	{
		host.StartCoroutine(coroutine1);
		host.StartCoroutine(coroutine2);
		// Waits until either coroutine has written a result; both started coroutines keep running
		// on the host in the meantime.
		while (status1 == eGenericStatus.None && status2 == eGenericStatus.None)
		{
			yield return null;
		}
		// If only one finished, its result is copied to the other status and the unfinished
		// coroutine is stopped.
		if (status1 == eGenericStatus.None)
		{
			status1.Set(status2);
			host.StopCoroutine(coroutine1);
		}
		else if (status2 == eGenericStatus.None)
		{
			status2.Set(status1);
			host.StopCoroutine(coroutine2);
		}
		else
		{
			// If both finished in the same frame, each status gets the enum member with the higher
			// numeric value.
			int status1_ = (int)status1.Value;
			int status2_ = (int)status2.Value;
			int combinedStat = Math.Max(status1_, status2_);
			status1.Set((eGenericStatus)combinedStat);
			status2.Set((eGenericStatus)combinedStat);
		}
		yield break;
	}
}
