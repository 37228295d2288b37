/*
 * Moves a camera between two transforms while blending rotation and field of view over Duration
 * seconds with a named easing. Play starts a coroutine that feeds eased ratios to SetValues and
 * ends with ratio 1. Stop sets a flag that the coroutine checks after each frame. FixOrientation
 * overwrites the rotation, duration and easing settings at Start.
 */
using UnityEngine;

public class CameraAnimation : MonoBehaviour
{
	[Tooltip("Leave empty for main camera")]
	public Camera Subject;

	[Tooltip("In seconds")]
	public float Duration;
	public EasingFunctions.Name Easing;

	public bool AnimatePosition;
	public Transform StartPosition;
	public Transform EndPosition;

	public bool AnimateRotation;
	public Vector3 StartRotation;
	public Vector3 EndRotation;

	public bool AnimateFov;
	public float StartFov;
	public float EndFov;

	public bool Playing { get; private set; }

	void Start()
	{
		FixOrientation();
	}

	public void FixOrientation()
	{
		// Get the camera rotated away from its horrible extreme angle and ready to give us the best view of the car

		var isRival = gameObject.name.ToLower().Contains("rival");
		// Rival cameras swing 140 degrees, others 220. With a yaw of 300, the others get (220 +
		// 300) % 360 = 160.
		var offset = isRival ? 140f : 180f + 40f;
		var y = transform.rotation.eulerAngles.y;
		StartRotation.x = 30f;
		EndRotation.x = 30f;
		StartRotation.y = (offset + y) % 360f;
		EndRotation.y = (offset + y) % 360f;
		// Rival cameras roll the other way.
		StartRotation.z = EndRotation.z = isRival ? 15f : -15f;

		Duration = 2f;
		Easing = EasingFunctions.Name.InOutBack;
	}

	public Coroutine Play()
	{
		if (Playing)
		{
			// A second Play while running returns null and starts nothing.
			return null;
		}

		StopRequested = false;
		return StartCoroutine(Animate());
	}

	public void Stop()
	{
		if (Playing)
		{
			StopRequested = true;
		}
	}

	System.Collections.IEnumerator Animate()
	{
		Playing = true;
		var ease = EasingFunctions.Get(Easing);
		// When Duration is 0 or less, the loop is skipped and SetValues(1) applies the end state
		// at once.
		for (var time = 0f; time < Duration; time += Time.deltaTime)
		{
			SetValues(ease(time / Duration));
			yield return null;
			// Stop is checked after the yield, so a stopped animation leaves the last applied
			// frame in place.
			if (StopRequested)
			{
				Playing = false;
				yield break;
			}
		}
		// The final call lands exactly on the end values even when the last frame overshoots
		// Duration.
		SetValues(1f);

		Playing = false;
	}

	void SetValues(float ratio)
	{
		var subject = Subject == null ? Camera.main : Subject;
		if (AnimatePosition)
		{
			var position = Vector3.Lerp(StartPosition.position, EndPosition.position, ratio);
			if (RaceInfo.PlayerCarController != null)
			{
				// While a player car exists, the height is pinned 2 units above its front-left
				// wheel.
				position.y = RaceInfo.PlayerCarController.Visuals.WheelMeshes[CarWheel.FrontLeft].transform.position.y + 2f;
			}
			subject.transform.position = position;
		}
		else
		{
			// Without position animation, the camera snaps to StartPosition only when the ratio is
			// exactly 0.
			if (ratio == 0f && StartPosition != null)
			{
				subject.transform.position = StartPosition.position;
			}
		}
		if (AnimateRotation)
		{
			subject.transform.eulerAngles = Vector3.Lerp(StartRotation, EndRotation, ratio);
		}
		if (AnimateFov)
		{
			subject.fieldOfView = Mathf.Lerp(StartFov, EndFov, ratio);
		}
	}

	bool StopRequested;
}
