// Stand-in for FluffyUnderware Curvy's CurvySplineSegment (global namespace): a control point of a CurvySpline and
// the Catmull-Rom segment from it to the next one, with its length sampled at the spline's refresh.
using UnityEngine;

public class CurvySplineSegment : MonoBehaviour
{
	public Vector3[] UserValues = new Vector3[0];

	public int SegmentIndex { get; private set; }

	// Distance along the spline at which this segment starts.
	public float Distance { get; private set; }

	public float Length { get; private set; }

	public Vector3 Position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}

	Vector3 P0, P1, P2, P3;
	float[] SampleDistances = { 0f };

	internal void Refresh(CurvySpline spline, int index, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float distance, int samples)
	{
		SegmentIndex = index;
		Distance = distance;
		P0 = p0;
		P1 = p1;
		P2 = p2;
		P3 = p3;
		SampleDistances = new float[samples + 1];
		Vector3 last = p1;
		float length = 0f;
		for (int i = 1; i <= samples; i++)
		{
			Vector3 point = Interpolate((float)i / samples);
			length += (point - last).magnitude;
			SampleDistances[i] = length;
			last = point;
		}
		Length = length;
	}

	// Catmull-Rom position at localF (0..1 along this segment).
	public Vector3 Interpolate(float localF)
	{
		float t = Mathf.Clamp01(localF);
		float t2 = t * t;
		float t3 = t2 * t;
		return 0.5f * ((2f * P1) + (P2 - P0) * t + (2f * P0 - 5f * P1 + 4f * P2 - P3) * t2 + (3f * P1 - P0 - 3f * P2 + P3) * t3);
	}

	public Vector3 GetTangent(float localF)
	{
		float t = Mathf.Clamp01(localF);
		Vector3 derivative = 0.5f * ((P2 - P0) + 2f * (2f * P0 - 5f * P1 + 4f * P2 - P3) * t + 3f * (3f * P1 - P0 - 3f * P2 + P3) * t * t);
		return derivative.normalized;
	}

	public Quaternion GetOrientationFast(float localF)
	{
		Vector3 tangent = GetTangent(localF);
		return tangent == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(tangent, Vector3.up);
	}

	// localF at a distance from this segment's start, from the sampled lengths.
	internal float DistanceToLocalF(float localDistance)
	{
		int samples = SampleDistances.Length - 1;
		if (samples <= 0 || Length <= 0f)
		{
			return 0f;
		}
		for (int i = 1; i <= samples; i++)
		{
			if (localDistance <= SampleDistances[i])
			{
				float span = SampleDistances[i] - SampleDistances[i - 1];
				float frac = span > 0f ? (localDistance - SampleDistances[i - 1]) / span : 0f;
				return (i - 1 + frac) / samples;
			}
		}
		return 1f;
	}
}
