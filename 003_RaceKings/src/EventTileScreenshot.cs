/*
 * Stages two cars on the track at set spline distances and drift angles, lights them, renders this
 * object's camera at 4096x2304 and writes a JPEG. TakeScreenshot runs the steps in order: an
 * optional track width override, player car setup, opponent car setup, lighting from the track or
 * from the supplied lights, a two-second wait, then the render-to-texture capture and file write.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventTileScreenshot : MonoBehaviour
{
	/// <summary>
	/// Each variant object's name supplies its car ID, with "__" replaced by "/".
	/// </summary>
	public Object	ForegroundCarVariant;
	public float	ForegroundCarSplineDist;
	public float	ForegroundCarDriftAngle;
	public Object	BackgroundCarVariant;
	public float	BackgroundCarSplineDist;
	public float	BackgroundCarDriftAngle;
	
	public SplineLight[] Lights;
	
	/// <summary>
	/// -1 means leave the scene's track width unchanged.
	/// </summary>
	public float TrackWidth = -1.0f;
	
	public IEnumerator TakeScreenshot()
	{
		if (TrackWidth != -1.0f)
		{
			TrackWidth trackWidth = FindObjectOfType<TrackWidth>();
			if (trackWidth != null)
				trackWidth.Width = this.TrackWidth;
		}
		
		// Each car is deleted, given its variant ID and has its setup awaited before any override
		// is written to the RaceInfo controller.
		CarLoader.DeleteCar(CarLoader.eSlot.Player);
		RaceInfo.PlayerCarVariantID = ForegroundCarVariant.name.Replace("__", "/");
		yield return StartCoroutine(RaceLoader.SetupPlayerCarCoroutine(SessionManager.Instance.GetTrackRoot()));
		// Applies the inspector's spline distance and drift angle; both wheel speeds get the same
		// fixed value of 30.
		RaceInfo.PlayerCarController.OverrideCar						= true;
		RaceInfo.PlayerCarController.OverrideSplineDistance				= ForegroundCarSplineDist;
		RaceInfo.PlayerCarController.OverrideDriftAngle					= ForegroundCarDriftAngle;
		RaceInfo.PlayerCarController.OverrideRearWheelSpeed				= RaceInfo.PlayerCarController.OverrideFrontWheelSpeed				= 30.0f;
		
		CarLoader.DeleteCar(CarLoader.eSlot.Opponent);
		RaceInfo.OpponentCarVariantID = BackgroundCarVariant.name.Replace("__", "/");
		yield return StartCoroutine(RaceLoader.SetupOpponentCarCoroutine(SessionManager.Instance.GetTrackRoot()));
		RaceInfo.OpponentCarController.OverrideCar						= true;
		RaceInfo.OpponentCarController.OverrideSplineDistance			= BackgroundCarSplineDist;
		RaceInfo.OpponentCarController.OverrideDriftAngle				= BackgroundCarDriftAngle;
		RaceInfo.OpponentCarController.OverrideRearWheelSpeed			= RaceInfo.OpponentCarController.OverrideFrontWheelSpeed			= 30.0f;
		
		
		// With no supplied lights, both cars use lighting from the scene's TrackData. Supplied
		// lights are applied only after the wait.
		if (Lights.Length == 0)
		{
			GameObject trackData = FindObjectOfType<TrackData>().gameObject;
			RaceInfo.PlayerCarController.SplineData.		SetupLighting(trackData);
			RaceInfo.OpponentCarController.SplineData.	SetupLighting(trackData);
		}
		
		// Wait for things to settle somewhat
		yield return new WaitForSeconds(2.0f);
		
		if (Lights.Length > 0)
		{
			// Up to three supplied lights go on a new SplineLightingNode added to this object, and
			// any further entries are ignored. Each car is then lit by sampling that node and the
			// reflection cubemaps at its body centre.
			SplineLightingNode node = gameObject.AddComponent<SplineLightingNode>();
			node.Light1 = Lights[0];
			if (Lights.Length >= 2)
				node.Light2 = Lights[1];
			if (Lights.Length >= 3)
				node.Light3 = Lights[2];

			Vector3 foregroundVisualBodyCentre = RaceInfo.PlayerCarController.Visuals.GetVisualBodyCentre();
			InterpolatedSplineLightingNode foregroundLighting = SplineLighting.GetLighting(node, foregroundVisualBodyCentre);
			ActiveReflectionCubemaps foregroundCubemaps = ReflectionCubemaps.GetActiveReflections(foregroundVisualBodyCentre);
			RaceInfo.PlayerCarController.Visuals.UpdateLighting(foregroundLighting, foregroundCubemaps);
			
			Vector3 backgroundVisualBodyCentre = RaceInfo.OpponentCarController.Visuals.GetVisualBodyCentre();
			InterpolatedSplineLightingNode backgroundLighting = SplineLighting.GetLighting(node, backgroundVisualBodyCentre);
			ActiveReflectionCubemaps backgroundCubemaps = ReflectionCubemaps.GetActiveReflections(backgroundVisualBodyCentre);
			RaceInfo.OpponentCarController.Visuals.UpdateLighting(backgroundLighting, backgroundCubemaps);
		}

		// The camera check happens after both cars are set up, so a missing camera still leaves
		// the cars staged.
		Camera cam = GetComponent<Camera>();
		if (cam == null)
		{
			Debug.LogError("EventTileScreenshot needs a camera bruv!");
			yield break;
		}

		// Four times a 1024x576 (16:9) frame, with a 24-bit depth buffer.
		int captureWidth  = 1024*4;
		int captureHeight = 576*4;

		RenderTexture renderTarget = RenderTexture.GetTemporary(captureWidth, captureHeight, 24);
		cam.targetTexture = renderTarget;
		cam.Render();
		// ReadPixels copies from the active render texture, so the target must be active first.
		// Both settings are cleared afterwards so later rendering no longer goes to this texture.
		RenderTexture.active = renderTarget;
		Texture2D tex = new Texture2D(captureWidth, captureHeight);
		tex.ReadPixels(new Rect(0.0f, 0.0f, captureWidth, captureHeight), 0, 0);
		tex.Apply();
		cam.targetTexture = null;
		RenderTexture.active = null;

		// Writes to ../MarketingScreenshots/EventTileScreenshots/<loaded level>/ relative to the
		// working directory, named after this object. WriteAllBytes overwrites any existing file.
		string filename				= name + ".jpg";
		string screenshotDir		= Path.Combine("..", "MarketingScreenshots", "EventTileScreenshots", ApplicationExtension.loadedLevelName);
		if (Directory.Exists(screenshotDir) == false)
			Directory.CreateDirectory(screenshotDir);
		string screenshotPath		= Path.Combine(screenshotDir, filename);
		byte[] bytes				= tex.EncodeToJPG(100);
		File.WriteAllBytes(screenshotPath, bytes);

		RenderTexture.ReleaseTemporary(renderTarget);
	}

	private void OnGUI()
	{
	}
}
