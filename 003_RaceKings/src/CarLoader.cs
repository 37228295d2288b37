/*
 * Loads a car into one of three static slots through a chain of asynchronous bundle loads: the
 * shared common car assets (once per process), then the variant definition, then the model prefab
 * for the current LOD bundle variant, then an optional livery texture. Each CarLoader instance
 * carries one request, while per-slot state (loading and cancel flags, variant ID, instantiated
 * object, requested LOD) lives in static arrays indexed by the slot. Each stage checks the slot's
 * cancel flag when its data arrives and aborts through LoadAbortCleanup, which reports null to the
 * callback. On success the car is activated and handed to the callback only after a background
 * memory cleanup finishes, and only then does the loading flag clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Fabric;
using UnityEngine;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class CarLoader
{
	private const Topic LogTopic = Topic.CarSelection;

	/// <summary>
	/// Validates the request and reserves the slot. On an empty ID or a busy slot it reports null
	/// through the callback and leaves InitialisedOk false, so a later StartLoad only logs. Any car
	/// already in the slot is destroyed before the loading flag is set.
	/// </summary>
	private CarLoader(eSlot slot, string carVariantId, bool instantiateCarGlows, Action<GameObject> callback = null)
	{
		if (string.IsNullOrEmpty(carVariantId))
		{
			Error("Requested load of empty/null car variant ID");
			if (callback != null)
			{
				callback(null);
			}
			return;
		}
		// Concurrent loads into the same slot are rejected rather than queued; LoadCoroutine is
		// the path that cancels and waits.
		if (LoadingCar[(int)slot])
		{
			Error("Can't load car variant {0} into '{1}' slot - already loading {2}!", carVariantId.Quote(), slot, ValueUtils.ToString(CarVariantID[(int)slot]));
			if (callback != null)
			{
				callback(null);
			}
			return;
		}
		Info("About to load car variant {0} into '{1}' slot (replacing {2})", carVariantId.Quote(), slot, ValueUtils.ToString(CarVariantID[(int)slot]));
		DeleteCar(slot);
		LoadingCar[(int)slot] = true;
		// The requested LOD is recorded per slot and later passed to ApplyVariant, while the model
		// bundle name is built from BundleVariant as it stands when the variant arrives.
		RequestedBundleVariant[(int)slot] = CarLoader.BundleVariant;
		CarSlot = slot;
		VariantId = carVariantId;
		Callback = callback;
		VariantAssetName = CarVariant.AssetName(carVariantId);
		InstantiateCarGlows = instantiateCarGlows;
		CarVariantID[(int)slot] = carVariantId;
		InitialisedOk = true;
	}

	public const string LiveryBundlePrefix = "cars/liveries/";

	[DebugEdit]
	public static eBundleVariant BundleVariant { get; private set; }

	public static void SetBundleVariant(eBundleVariant variant)
	{
		BundleVariant = variant;
	}

	/// <summary>
	/// Returns null while a load is in progress, and also when the slot holds no car.
	/// </summary>
	public static GameObject GetCar(eSlot slot)
	{
		if (LoadingCar[(int)slot])
		{
			Debug.LogError(Topic.CarSelection, "Attempting to access [{0}] car slot while loading. Returning NULL", slot);
			return null;
		}
		return CarGameObject[(int)slot];
	}

	public static bool GetCarLoading(eSlot slot)
	{
		return LoadingCar[(int)slot];
	}

	/// <summary>
	/// Only sets a flag; the running load sees it at its next stage callback, so the slot stays in
	/// the loading state until then.
	/// </summary>
	public static void CancelLoad(eSlot slot)
	{
		if (!LoadingCar[(int)slot])
		{
			Debug.LogError(Topic.CarSelection, "Trying to cancel a load in '{0}' slot when nothiong is loading!", slot);
		}
		else
		{
			CancelLoading[(int)slot] = true;
		}
	}

	/// <summary>
	/// When a load is in progress and no car object exists yet, nothing is deleted and the request
	/// is only logged.
	/// </summary>
	public static void DeleteCar(eSlot slot)
	{
		if (CarGameObject[(int)slot] != null)
		{
			UnityEngine.Object.Destroy(CarGameObject[(int)slot]);
			CarGameObject[(int)slot] = null;
			CarVariantID[(int)slot] = null;
		}
		else if (LoadingCar[(int)slot])
		{
			Debug.LogError(Topic.CarSelection, "Trying to delete a car from '{0}' slot while car {1} is loading!", slot, CarVariantID[(int)slot]);
		}
	}

	public static string GetCarVariantID(eSlot slot)
	{
		return CarVariantID[(int)slot];
	}

	/// <summary>
	/// Cancels any load in the slot, waits frame by frame for the loading flag to clear, then
	/// starts a new load and yields until the wrapped callback fires, whether with a car or with
	/// null.
	/// </summary>
	public static System.Collections.Generic.IEnumerator<YieldInstruction> LoadCoroutine(eSlot slot, string carVariantId, bool instantiateCarGlows, Action<GameObject> callback)
	{
		if (GetCarLoading(slot))
		{
			CancelLoad(slot);
		}
		while (GetCarLoading(slot))
		{
			yield return null;
		}
		bool done = false;
		// The wrapper is always non-null, so StartLoad's callback check passes even when the
		// caller passes no callback.
		CarLoader carLoader = new CarLoader(slot, carVariantId, instantiateCarGlows, delegate(GameObject obj)
		{
			if (callback != null)
			{
				callback(obj);
			}
			done = true;
		});
		carLoader.StartLoad();
		while (!done)
		{
			yield return null;
		}
	}

	public static string LiveryBundleName(string liveryName)
	{
		// Splits at the first slash only: "Buggy/tex/a" gives model "Buggy" and texture "tex/a"; a
		// name with no slash yields one part, and reading parts[1] then throws.
		string[] parts = liveryName.Split(new char[1] { '/' }, 2, StringSplitOptions.None);
		return LiveryBundleName(parts[0], parts[1]);
	}

	public static string LiveryBundleName(string modelName, string textureName)
	{
		// Keeps the first 8 characters of the hashed texture name, so model "Buggy" maps to
		// "cars/liveries/buggy/" followed by those 8 characters.
		string hash = Hasher<SHA1CryptoServiceProvider>.HashString(textureName).Substring(0, 8);
		return $"{"cars/liveries/"}{modelName.ToLower()}/{hash}";
	}

	private void StartLoad()
	{
		if (!InitialisedOk)
		{
			Error("Ignoring StartLoad() call as we failed to initialise correctly");
		}
		else if (Callback == null)
		{
			Error("No callback specified for asynchronous car load");
		}
		else
		{
			StartFirstLoad();
		}
	}

	/// <summary>
	/// CommonAssets is static, so the common bundle is loaded once and reused by later loads into
	/// any slot.
	/// </summary>
	private void StartFirstLoad()
	{
		if (CommonAssets == null)
		{
			StartCommonAssetsLoad();
		}
		else
		{
			StartVariantLoad();
		}
	}

	private void StartCommonAssetsLoad()
	{
		CarCommonAssetsLoader loader = BundleManager.GetLoader<CarCommonAssetsLoader>("cars/models/common_assets");
		if (loader == null)
		{
			LoadAbortCleanup();
			return;
		}
		Info("Starting asynchronous load from bundle {0} into '{1}' slot", "cars/models/common_assets".Quote(), CarSlot);
		loader.StartLoad(CommonAssetsLoadSucceeded, LoadFailed);
	}

	private void CommonAssetsLoadSucceeded(CommonCarAssets assets)
	{
		Info("Successfully loaded common car assets into '{0}' slot", CarSlot);
		CommonAssets = assets;
		if (CancelLoading[(int)CarSlot])
		{
			Info("Cancelled load into '{0}' slot", CarSlot);
			LoadAbortCleanup();
		}
		else
		{
			StartVariantLoad();
		}
	}

	private void StartVariantLoad()
	{
		string bundleName = BundleManager.BundleForAsset("CarVariant", VariantAssetName);
		BundleLoader loader = BundleManager.GetLoader(bundleName);
		if (loader == null)
		{
			Error("Failed to load bundle for {0} because the BundleLoader was null!");
			LoadAbortCleanup();
			return;
		}
		if (bundleName == null)
		{
			Error("Failed to load bundle for {0}!");
			LoadAbortCleanup();
			return;
		}
		Info("Starting asynchronous load of variant {0} from bundle {1} into '{2}' slot", VariantId.Quote(), bundleName.Quote(), CarSlot);
		loader.StartLoad<CarVariant>(VariantAssetName, VariantLoadSucceeded, LoadFailed);
	}

	private void VariantLoadSucceeded(CarVariant variant)
	{
		Info("Successfully loaded variant {0} into '{1}' slot", VariantId.Quote(), CarSlot);
		if (CancelLoading[(int)CarSlot])
		{
			Info("Cancelled load into '{0}' slot", CarSlot);
			LoadAbortCleanup();
			return;
		}
		Variant = variant;
		string modelName = Variant.Prefab;
		// For prefab "Buggy" with LOD1 this gives bundle "cars/models/buggy.lod1"; the asset
		// requested from it is "Buggy_LOD1".
		string bundleName = "cars/models/" + modelName.ToLower() + "." + CarLoader.BundleVariant.ToString().ToLower();
		if (!BundleManager.Exists(bundleName))
		{
			Error("Bundle {0} doesn't exist", bundleName.Quote());
			Callback(null);
			LoadingCar[(int)CarSlot] = false;
			return;
		}
		modelName = modelName + "_" + CarLoader.BundleVariant;
		CarModelLoader loader = BundleManager.GetLoader<CarModelLoader>(bundleName);
		// Must be set before StartLoad, because the model loader resolves the prefab's external
		// material and texture references against these shared assets.
		loader.CommonAssets = CommonAssets;
		Info("Starting asynchronous load of car model {0} into from bundle {1} into '{2}' slot", modelName.Quote(), bundleName.Quote(), CarSlot);
		loader.StartLoad(modelName, ModelLoadSucceeded, LoadFailed);
	}

	private void LoadFailed(string error, string url)
	{
		Error("Car load failed: {0}:\n{1}", error, url);
		LoadAbortCleanup();
	}

	/// <summary>
	/// Resets the slot: destroys any instantiated car and clears its ID, reports null, then clears
	/// the loading and cancel flags. The callback runs while the loading flag is still set, so
	/// GetCar called from inside it returns null.
	/// </summary>
	private void LoadAbortCleanup()
	{
		if (CarGameObject[(int)CarSlot] != null)
		{
			UnityEngine.Object.Destroy(CarGameObject[(int)CarSlot]);
			CarGameObject[(int)CarSlot] = null;
		}
		Info("LoadAbortCleanup: clear CarVariantID[{0}]".LogRichText("magenta"), CarSlot.ToString());
		CarVariantID[(int)CarSlot] = null;
		Callback(null);
		LoadingCar[(int)CarSlot] = false;
		CancelLoading[(int)CarSlot] = false;
	}

	private void ModelLoadSucceeded(GameObject prefab)
	{
		Info("Successfully loaded prefab {0} into '{1}' slot", ValueUtils.ToString(prefab), CarSlot);
		if (CancelLoading[(int)CarSlot])
		{
			Info("Cancelled load into '{0}' slot", CarSlot);
			LoadAbortCleanup();
			return;
		}
		// The instance survives scene loads and stays inactive until FinishedCleanup, so nothing
		// runs on it while visuals are still being applied.
		GameObject gameObject = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		if (gameObject == null)
		{
			Error("Could not instantiate car prefab {0}: slot: {1}".LogRichText(Color.magenta), prefab.name.Quote(), CarSlot.ToString());
			CarVariantID[(int)CarSlot] = null;
			Callback(null);
			LoadingCar[(int)CarSlot] = false;
			return;
		}
		// For example "CarSlot_Player_red/abc" for the Player slot.
		gameObject.name = $"CarSlot_{CarSlot}_{VariantId}";
		CarGameObject[(int)CarSlot] = gameObject;
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		gameObject.SetActive(false);
		CarShadow shadow = gameObject.GetComponentInChildren<CarShadow>();
		if (shadow == null)
		{
			Error(gameObject, "Car {0} doesn't contain a CarShadow!", gameObject.name.Quote());
		}
		else
		{
			shadow.InstantiateGlows = InstantiateCarGlows;
		}
		CarVariantEditor variantEditor = gameObject.GetComponentInChildren<CarVariantEditor>();
		if (variantEditor == null)
		{
			Error(gameObject, "Car {0} doesn't contain a CarVariantEditor - please add one!", gameObject.name.Quote());
		}
		else
		{
			variantEditor.CarVariantId = VariantId;
		}
		// Without a decal texture, or when no loader exists for the livery bundle, visuals are
		// applied with no livery rather than the load failing.
		string decalAlbedo = Variant.DecalAlbedo;
		if (string.IsNullOrEmpty(decalAlbedo))
		{
			FixVisuals(gameObject, null);
			return;
		}
		string bundleName = LiveryBundleName(Variant.Prefab, decalAlbedo);
		BundleLoader loader = BundleManager.GetLoader(bundleName);
		if (loader == null)
		{
			Error("Failed to get loader for bundle {0}", bundleName.Quote());
			FixVisuals(gameObject, null);
		}
		else
		{
			Info("Starting asynchronous load of car livery {0} from bundle {1} into '{2}' slot", decalAlbedo.Quote(), bundleName.Quote(), CarSlot);
			// A failed livery load goes through LoadFailed, which destroys the car already stored
			// in the slot.
			loader.StartLoad(decalAlbedo, delegate(Texture2D livery)
			{
				FixVisuals(gameObject, livery);
			}, LoadFailed);
		}
	}

	private void FixVisuals(GameObject car, Texture2D livery)
	{
		if (livery != null)
		{
			Info("Successfully loaded livery texture {0} into '{1} slot", livery.name.Quote(), CarSlot);
		}
		if (CancelLoading[(int)CarSlot])
		{
			Info("Cancelled load into '{0}' slot", CarSlot);
			LoadAbortCleanup();
			return;
		}
		if (car != null)
		{
			CarVisuals visuals = car.GetComponent<CarVisuals>();
			if (visuals == null)
			{
				Error(car, "No \"CarVisuals\" component on GameObject {0}", car.name.Quote());
			}
			CarPhysics physics = car.GetComponent<CarPhysics>();
			if (physics == null)
			{
				Error(car, "No \"CarPhysics\" component on GameObject {0}", car.name.Quote());
			}
			if (visuals != null && physics != null)
			{
				// Paint style is the ID text before the first slash: "red/abc" gives "red", and an
				// ID with no slash is used whole.
				string paintStyle = VariantId.Split(new char[1] { '/' }, 2, StringSplitOptions.None)[0];
				visuals.ApplyVariant(Variant, paintStyle, physics, livery, (int)RequestedBundleVariant[(int)CarSlot]);
			}
		}
		// The callback is deferred until the background memory cleanup completes.
		MemoryCleanupManager.StartBackgroundCleanup("CarLoader.FixVisuals()", delegate
		{
			FinishedCleanup(car);
		});
	}

	private void FinishedCleanup(GameObject car)
	{
		if (car != null)
		{
			car.SetActive(true);
			try
			{
				Callback(car);
			}
			finally
			{
				// Runs even if the callback throws, so the slot is not left marked as loading.
				LoadingCar[(int)CarSlot] = false;
			}

		}
	}

	[DebugPanelManualGUI]
	private static void DebugSlots()
	{
		// Iterates the three real slots, the eSlot values below Count.
		for (int i = 0; i < 3; i++)
		{
			bool isLoading = LoadingCar[i];
			string variantId = CarVariantID[i];
			eBundleVariant requestedVariant = RequestedBundleVariant[i];
			using (DebuggableClassRenderer.Item(((eSlot)i).ToString()))
			{
				string label = null;
				if (string.IsNullOrEmpty(variantId))
				{
					label = "[empty slot]";
				}
				else
				{
					string state = (isLoading ? "loading" : "loaded");
					label = $"{state} {variantId.Quote()} ({requestedVariant})";
				}
				GUILayout.Label(label);
			}
		}
	}

	private void Info(string format, params object[] args)
	{
	}

	private void Info(UnityEngine.Object context, string format, params object[] args)
	{
	}

	private void Warn(string format, params object[] args)
	{
		Debug.LogWarning(Topic.CarSelection, LogPrefix() + format, args);
	}

	private void Warn(UnityEngine.Object context, string format, params object[] args)
	{
		Debug.LogWarning(Topic.CarSelection, context, LogPrefix() + format, args);
	}

	private void Error(string format, params object[] args)
	{
		Debug.LogError(Topic.CarSelection, format, args);
	}

	private void Error(UnityEngine.Object context, string format, params object[] args)
	{
		Debug.LogError(Topic.CarSelection, context, LogPrefix() + format, args);
	}

	private string LogPrefix()
	{
		// Gives a prefix such as "[red/abc] " to warnings and to errors logged with a context
		// object.
		return (VariantId != null) ? $"[{VariantId}] " : string.Empty;
	}

	static CarLoader()
	{
		// All slots start empty and idle, and models load at LOD0 until SetBundleVariant changes
		// it.
		LoadingCar = new bool[3];
		CancelLoading = new bool[3];
		CarVariantID = new string[3];
		CarGameObject = new GameObject[3];
		RequestedBundleVariant = new eBundleVariant[3];
		BundleVariant = eBundleVariant.LOD0;
	}

	private static CommonCarAssets CommonAssets;

	private static bool[] LoadingCar;

	private static bool[] CancelLoading;

	private static string[] CarVariantID;

	private static GameObject[] CarGameObject;

	private static eBundleVariant[] RequestedBundleVariant;

	private eSlot CarSlot;

	private string VariantId;

	private bool InitialisedOk;

	private Action<GameObject> Callback;

	private string VariantAssetName;

	private CarVariant Variant;

	private bool InstantiateCarGlows;

	public enum eBundleVariant
	{
		LOD0,
		LOD1,
		LOD2
	}

	public enum eSlot
	{
		Player,
		Opponent,
		PhotoStudio,
		Count,
		/// <summary>
		/// Alias for the same index as Player.
		/// </summary>
		Player0 = Player
	}
}
