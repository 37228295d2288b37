using System;
using System.Collections.Generic;
using UnityEngine;

// Takes snapshots of cars for the screens: loads each requested car variant into the photo studio's car slot,
// poses it in front of one of the studio's camera set-ups and renders it into a texture, one request at a time.
[PersistSubPath("Car Photo Studio")]
public class CarPhotoStudio : PersistentSingleton<CarPhotoStudio>
{
	private const Topic LogTopic = Topic.Garage;
	private const string PrefabName = "CarPhotoStudio";

	public enum eRenderCameras
	{
		MyCarsCameraSetup,
		VSScreenPlayerCarCameraSetup,
		VSScreenOpponentCarCameraSetup,
	}

	public enum eSnapshotSize
	{
		Small,
		Medium,
		Large,
	}

	private class Request
	{
		public string VariantId;
		public eSnapshotSize? SnapshotSize;
		public Vector2 Size;
		public eRenderCameras Cameras;
		public PhotoStudioFlags Flags;
		public Action<bool, Texture2D> Callback;
	}

	public static readonly Vector2 SmallRenderSize = new Vector2(320f, 160f);
	public static readonly Vector2 MediumRenderSize = new Vector2(512f, 256f);
	public static readonly Vector2 LargeRenderSize = new Vector2(1024f, 512f);

	private static readonly List<Request> Requests = new List<Request>();

	private Dictionary<string, Texture2D> Cache;
	private CarPhotoStudioParameters Parameters;

	public static void RequestSnapshot(eSnapshotSize size, string variantId, eRenderCameras cameras, Action<bool, Texture2D> callback)
	{
		RequestSnapshot(size, variantId, cameras, PhotoStudioFlags.None, callback);
	}

	public static void RequestSnapshot(eSnapshotSize size, string variantId, eRenderCameras cameras, PhotoStudioFlags flags, Action<bool, Texture2D> callback)
	{
		AddRequest(new Request { VariantId = variantId, SnapshotSize = size, Size = RenderSize(size), Cameras = cameras, Flags = flags, Callback = callback });
	}

	public static void RequestSnapshot(Vector2 size, string variantId, eRenderCameras cameras, Action<bool, Texture2D> callback)
	{
		AddRequest(new Request { VariantId = variantId, Size = size, Cameras = cameras, Flags = PhotoStudioFlags.None, Callback = callback });
	}

	// Drops every waiting request for the variant.
	public static void CancelSnapshot(string variantId)
	{
		Requests.RemoveAll(request => request.VariantId == variantId);
	}

	// Drops the first waiting request for the variant at that size; false if there was none.
	public static bool CancelSnapshot(string variantId, eSnapshotSize size)
	{
		int index = Requests.FindIndex(request => request.VariantId == variantId && request.SnapshotSize == size);
		if (index < 0)
		{
			return false;
		}
		Requests.RemoveAt(index);
		return true;
	}

	public static bool HasRenderRequests()
	{
		return Requests.Count > 0;
	}

	// The render target size, in pixels, for a UI element of the given size.
	public static int GetRenderTargetSize(int uiSize)
	{
		return Mathf.RoundToInt(uiSize * Screen.height / ScreenManager.ReferenceResolution.y);
	}

	public static Vector2 GetRenderTargetSize(Vector2 uiSize)
	{
		return new Vector2(GetRenderTargetSize((int)uiSize.x), GetRenderTargetSize((int)uiSize.y));
	}

	public bool SnapshotIsCached(eSnapshotSize size, string variantId, eRenderCameras cameras)
	{
		Texture2D texture;
		return Cache.TryGetValue(CacheKey(variantId, RenderSize(size), cameras), out texture) && texture != null;
	}

	void Awake()
	{
		Cache = new Dictionary<string, Texture2D>();
		Parameters = LoadChildPrefab<CarPhotoStudioParameters>(PrefabName);
		StartCoroutine(Worker());
	}

	private static void AddRequest(Request request)
	{
		if ((request.Flags & PhotoStudioFlags.FrontOfQueue) != 0)
		{
			Requests.Insert(0, request);
		}
		else
		{
			Requests.Add(request);
		}
	}

	private static Vector2 RenderSize(eSnapshotSize size)
	{
		switch (size)
		{
			case eSnapshotSize.Small:
				return SmallRenderSize;
			case eSnapshotSize.Medium:
				return MediumRenderSize;
			default:
				return LargeRenderSize;
		}
	}

	private static string CacheKey(string variantId, Vector2 size, eRenderCameras cameras)
	{
		return string.Format("{0}|{1}x{2}|{3}", variantId, (int)size.x, (int)size.y, cameras);
	}

	private IEnumerator<YieldInstruction> Worker()
	{
		while (true)
		{
			if (Requests.Count == 0)
			{
				yield return null;
				continue;
			}

			Request request = Requests[0];
			string key = CacheKey(request.VariantId, request.Size, request.Cameras);
			Texture2D snapshot;
			if (Cache.TryGetValue(key, out snapshot) && snapshot != null)
			{
				Requests.Remove(request);
				request.Callback(true, snapshot);
				continue;
			}

			if (Parameters == null)
			{
				Debug.LogError(LogTopic, "No {0} prefab, so can't take a snapshot of {1}", PrefabName.Quote(), request.VariantId.Quote());
				Requests.Remove(request);
				request.Callback(false, null);
				continue;
			}

			GameObject car = CarLoader.GetCarVariantID(CarLoader.eSlot.PhotoStudio) == request.VariantId ? CarLoader.GetCar(CarLoader.eSlot.PhotoStudio) : null;
			if (car == null)
			{
				yield return StartCoroutine(CarLoader.LoadCoroutine(CarLoader.eSlot.PhotoStudio, request.VariantId, false, loaded => car = loaded));
			}

			// The request may have been cancelled while its car loaded.
			if (!Requests.Remove(request))
			{
				continue;
			}

			if (car == null)
			{
				Debug.LogError(LogTopic, "Failed to load car {0} for its snapshot", request.VariantId.Quote());
				request.Callback(false, null);
				continue;
			}

			snapshot = TakeSnapshot(car, request);
			if ((request.Flags & PhotoStudioFlags.DontCache) == 0)
			{
				Cache[key] = snapshot;
			}
			request.Callback(true, snapshot);
		}
	}

	private Texture2D TakeSnapshot(GameObject car, Request request)
	{
		CarPhotoStudioLightAndCamera setup = Setup(request.Cameras);
		car.transform.SetParent(Parameters.CarNode, false);
		car.transform.localPosition = Vector3.zero;
		car.transform.localRotation = Quaternion.identity;
		PoseCar(car);

		int width = (int)request.Size.x;
		int height = (int)request.Size.y;
		RenderTexture target = RenderTexture.GetTemporary(width, height, 24);
		if (setup.Light != null)
		{
			setup.Light.enabled = true;
		}
		setup.Camera.targetTexture = target;
		setup.Camera.Render();

		RenderTexture.active = target;
		Texture2D snapshot = new Texture2D(width, height, TextureFormat.ARGB32, false);
		snapshot.name = request.VariantId;
		snapshot.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
		snapshot.Apply(false);
		RenderTexture.active = null;

		setup.Camera.targetTexture = null;
		if (setup.Light != null)
		{
			setup.Light.enabled = false;
		}
		RenderTexture.ReleaseTemporary(target);
		return snapshot;
	}

	// Turns the front wheels to the studio's angle and lights the car from the studio's light node, as the hub's car creator does.
	private void PoseCar(GameObject car)
	{
		CarVisuals visuals = car.GetComponent<CarVisuals>();
		CarPhysics physics = car.GetComponent<CarPhysics>();
		if (visuals == null || physics == null)
		{
			return;
		}
		physics.WheelColliders[CarWheel.FrontLeft].steerAngle = Parameters.WheelAngle;
		physics.WheelColliders[CarWheel.FrontRight].steerAngle = Parameters.WheelAngle;
		if (Parameters.LightNode != null)
		{
			Vector3 visualBodyCentre = visuals.GetVisualBodyCentre();
			visuals.UpdateLighting(SplineLighting.GetLighting(Parameters.LightNode, visualBodyCentre), ReflectionCubemaps.GetActiveReflections(visualBodyCentre));
		}
		visuals.UpdateVisualWheels(physics.WheelColliders, 0, 0, 0);
	}

	private CarPhotoStudioLightAndCamera Setup(eRenderCameras cameras)
	{
		switch (cameras)
		{
			case eRenderCameras.VSScreenPlayerCarCameraSetup:
				return Parameters.VSScreenPlayerCarCameraSetup;
			case eRenderCameras.VSScreenOpponentCarCameraSetup:
				return Parameters.VSScreenOpponentCarCameraSetup;
			default:
				return Parameters.MyCarsCameraSetup;
		}
	}
}
