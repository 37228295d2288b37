/*
 * Turns a glow quad toward the camera before each render, in the editor too. It can shrink it or
 * fade it as the camera leaves the light's forward axis.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightGlow : MonoBehaviour
{
	public float Size = 1;
	public bool ScaleSizeWithAngle;

	public float AngleLimit = 90;
	public bool ScaleOpacityWithAngle;

	public bool DontLookAtCamera;
	public bool HideLightTrails;
	public bool BrakeLightOnly;

	public float ForwardRotationX;
	public float ForwardRotationY;
	Vector3 Forward;
	Material GlowMaterial;

	void OnWillRenderObject()
	{
		DoUpdate(Camera.current);
	}

	void DoUpdate(Camera cam)
	{
		// Forward is cached in play mode but recomputed in the editor, so inspector rotation
		// changes show at once.
		if (Forward == Vector3.zero || !Application.isPlaying)
		{
			Forward = Quaternion.Euler(ForwardRotationX, ForwardRotationY, 0f) * Vector3.forward;
		}

		var toCam = cam.transform.position - transform.position;

		if (!DontLookAtCamera)
		{
			var angle = Mathf.Atan2(toCam.x, toCam.z) * Mathf.Rad2Deg;
			// Only yaw is set, so the glow faces the camera horizontally and stays upright.
			transform.rotation = Quaternion.Euler(0f, angle + 180f, 0f);
		}

		if (ScaleSizeWithAngle || ScaleOpacityWithAngle)
		{
			var forward = transform.parent == null ? Forward : transform.parent.TransformDirection(Forward);
			var normalisedToCam = Vector3.Normalize(toCam);

			var dot = Vector3.Dot(forward, normalisedToCam);
			// The ratio is 1 head-on and falls off cubically. With AngleLimit 90, a camera at 90
			// degrees gives dot 0, d 1, ratio 0. With AngleLimit 45, 60 degrees gives dot 0.5, d
			// 1, ratio 0.
			var f = 90f / AngleLimit;
			var d = (1f - dot) * f;
			var ratio = Mathf.Max(1f - d * d * d, 0f);

			if (ScaleSizeWithAngle)
			{
				var p = ratio * Size;
				transform.localScale = new Vector3(p, p, p);
			}

			if (ScaleOpacityWithAngle)
			{
				if (GlowMaterial == null || !Application.isPlaying)
				{
					GlowMaterial = GetComponent<Renderer>().sharedMaterial;
				}
				if (GlowMaterial != null)
				{
					// Writing to the shared material changes opacity for every renderer that uses
					// it.
					GlowMaterial.SetFloat("_Opacity", ratio);
				}
			}
		}
		else
		{
			if (!Application.isPlaying)
			{
				transform.localScale = new Vector3(Size, Size, Size);
			}
		}
	}
}
