using UnityEngine;

// Blurs what a camera renders behind overlay screens: the blur amount moves to its target over BlurDuration.
[RequireComponent(typeof(Camera))]
public class CameraBlur : MonoBehaviour
{
	public float BlurDuration = 0.25f;

	public float BlurAmount { get; private set; }
	private float TargetBlurAmount;

	public void BlurCameraOverTime(float targetBlurAmount)
	{
		TargetBlurAmount = Mathf.Clamp01(targetBlurAmount);
		enabled = true;
	}

	private void Update()
	{
		float step = (BlurDuration > 0f) ? Time.deltaTime / BlurDuration : 1f;
		BlurAmount = (BlurAmount < TargetBlurAmount) ? Mathf.Min(BlurAmount + step, TargetBlurAmount) : Mathf.Max(BlurAmount - step, TargetBlurAmount);
	}
}
