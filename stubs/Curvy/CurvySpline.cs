// Stand-in for FluffyUnderware Curvy's CurvySpline (global namespace, as the game's callers use it): a closed
// Catmull-Rom spline through its control points (its child CurvySplineSegments), with real lengths and look-ups.
using System.Collections.Generic;
using UnityEngine;

public class CurvySpline : MonoBehaviour
{
	// Samples per segment for the length approximation (Curvy's Granularity).
	public int Granularity = 20;

	// Size of each control point's UserValues array.
	public int UserValueSize;

	public List<CurvySplineSegment> ControlPoints = new List<CurvySplineSegment>();

	public bool IsInitialized { get; private set; }

	public float Length { get; private set; }

	// On a closed spline every control point starts a segment.
	public List<CurvySplineSegment> Segments
	{
		get { return ControlPoints; }
	}

	public static CurvySpline Create(CurvySpline takeOptionsFrom)
	{
		CurvySpline spline = new GameObject("Curvy Spline").AddComponent<CurvySpline>();
		if (takeOptionsFrom != null)
		{
			spline.Granularity = takeOptionsFrom.Granularity;
			spline.UserValueSize = takeOptionsFrom.UserValueSize;
		}
		return spline;
	}

	void Start()
	{
		if (!IsInitialized)
		{
			RefreshImmediately();
		}
	}

	// Adds a control point after insertAfter (at the end when null).
	public CurvySplineSegment Add(CurvySplineSegment insertAfter, bool refresh)
	{
		GameObject go = new GameObject("CP" + ControlPoints.Count.ToString("D4"));
		go.transform.SetParent(transform, false);
		CurvySplineSegment cp = go.AddComponent<CurvySplineSegment>();
		cp.UserValues = new Vector3[UserValueSize];
		int index = insertAfter == null ? ControlPoints.Count : ControlPoints.IndexOf(insertAfter) + 1;
		ControlPoints.Insert(index, cp);
		if (refresh)
		{
			RefreshImmediately();
		}
		return cp;
	}

	// Takes up the control points among the children and recomputes the segments' lengths.
	public void RefreshImmediately()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			CurvySplineSegment cp = transform.GetChild(i).GetComponent<CurvySplineSegment>();
			if (cp != null && !ControlPoints.Contains(cp))
			{
				ControlPoints.Add(cp);
			}
		}
		ControlPoints.RemoveAll(cp => cp == null);

		int count = ControlPoints.Count;
		Vector3[] points = new Vector3[count];
		for (int i = 0; i < count; i++)
		{
			points[i] = ControlPoints[i].Position;
		}

		float distance = 0f;
		for (int i = 0; i < count; i++)
		{
			CurvySplineSegment segment = ControlPoints[i];
			segment.Refresh(this, i,
				points[(i + count - 1) % count], points[i], points[(i + 1) % count], points[(i + 2) % count],
				distance, Mathf.Max(1, Granularity));
			distance += segment.Length;
		}
		Length = distance;
		IsInitialized = true;
	}

	// Total fraction (0..1 over the whole spline) at a distance along it.
	public float DistanceToTF(float distance)
	{
		int count = ControlPoints.Count;
		if (count == 0 || Length <= 0f)
		{
			return 0f;
		}
		distance = Mathf.Clamp(distance, 0f, Length);

		int lo = 0, hi = count - 1;
		while (lo < hi)
		{
			int mid = (lo + hi + 1) / 2;
			if (ControlPoints[mid].Distance <= distance)
			{
				lo = mid;
			}
			else
			{
				hi = mid - 1;
			}
		}
		CurvySplineSegment segment = ControlPoints[lo];
		return (lo + segment.DistanceToLocalF(distance - segment.Distance)) / count;
	}

	public CurvySplineSegment TFToSegment(float tf, out float localF)
	{
		int count = ControlPoints.Count;
		if (count == 0)
		{
			localF = 0f;
			return null;
		}
		float f = Mathf.Clamp01(tf) * count;
		int index = Mathf.Min((int)f, count - 1);
		localF = f - index;
		return ControlPoints[index];
	}

	Vector3 Interpolate(float tf)
	{
		float localF;
		CurvySplineSegment segment = TFToSegment(tf, out localF);
		return segment == null ? Vector3.zero : segment.Interpolate(localF);
	}

	public Vector3 InterpolateByDistance(float distance)
	{
		return Interpolate(DistanceToTF(distance));
	}

	Vector3 GetTangent(float tf)
	{
		float localF;
		CurvySplineSegment segment = TFToSegment(tf, out localF);
		return segment == null ? Vector3.forward : segment.GetTangent(localF);
	}

	public Vector3 GetTangentByDistanceFast(float distance)
	{
		return GetTangent(DistanceToTF(distance));
	}

	public Quaternion GetOrientationFast(float tf)
	{
		float localF;
		CurvySplineSegment segment = TFToSegment(tf, out localF);
		return segment == null ? Quaternion.identity : segment.GetOrientationFast(localF);
	}
}
