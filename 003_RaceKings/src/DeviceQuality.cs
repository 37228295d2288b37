using System.Collections;
using UnityEngine;

// What the device is and how much work it can take: picks shader, environment and car LODs, buffer resolution,
// frame rate and cheap car physics from the GPU and CPU quality (detected, or overridden by the player).
public static class DeviceQuality
{
	public enum eGPUQuality { None, Low, Medium, High }
	public enum eCPUQuality { None, Low, High }
	public enum eScreenRes { Auto, Low, Medium, High }

	private const int LowMemoryMB = 1500;
	private const float MinAverageRaceFPS = 25f;

	private static readonly LocalSettings Settings = new LocalSettings("DeviceQuality");

	// Device facts.
	public static string Model { get; private set; }
	public static string Manufacturer { get; private set; }
	public static string Board { get; private set; }
	public static string Soc { get; private set; }
	public static string OsVersion { get; private set; }
	public static string GpuModel { get; private set; }
	public static string GpuVendor { get; private set; }
	public static int GpuMemory { get; private set; }
	public static int GpuShaderLevel { get; private set; }
	public static int Memory { get; private set; }
	public static int CpuCount { get; private set; }
	public static int CpuFrequency { get; private set; }
	public static int Bits { get; private set; }
	public static float ScreenDpi { get; private set; }
	public static int FullScreenWidth { get; private set; }
	public static int FullScreenHeight { get; private set; }

	// Chosen settings.
	public static eGPUQuality GPUQuality { get; private set; }
	public static eCPUQuality CPUQuality { get; private set; }
	public static int ShaderLod { get; private set; }
	public static int EnvLod { get; private set; }
	public static int CarLod { get; private set; }
	public static bool CheapCarPhysics { get; private set; }
	public static int VSyncCount { get; private set; }
	public static float ScreenResolutionScale { get; private set; } = 1f;
	public static float SceneCameraResolutionScale { get; private set; } = 1f;
	public static float ParticleResolutionScale { get; private set; } = 1f;

	private static bool ScreenResChanging;
	private static int CaptureStartFrame = -1;
	private static float CaptureStartTime;

	public static eGPUQuality GPUQualityOverride
	{
		get { return Settings.GetEnum("GPUQualityOverride", eGPUQuality.None); }
		set { Settings.SetEnum("GPUQualityOverride", value); Settings.Save(); }
	}

	public static eCPUQuality CPUQualityOverride
	{
		get { return Settings.GetEnum("CPUQualityOverride", eCPUQuality.None); }
		set { Settings.SetEnum("CPUQualityOverride", value); Settings.Save(); }
	}

	public static eScreenRes ScreenRes
	{
		get { return Settings.GetEnum("ScreenRes", eScreenRes.Auto); }
		set { Settings.SetEnum("ScreenRes", value); Settings.Save(); }
	}

	public static IEnumerator Init()
	{
		Model = SystemInfo.deviceModel;
		OsVersion = SystemInfo.operatingSystem;
		GpuModel = SystemInfo.graphicsDeviceName;
		GpuVendor = SystemInfo.graphicsDeviceVendor;
		GpuMemory = SystemInfo.graphicsMemorySize;
		GpuShaderLevel = SystemInfo.graphicsShaderLevel;
		Memory = SystemInfo.systemMemorySize;
		CpuCount = SystemInfo.processorCount;
		CpuFrequency = SystemInfo.processorFrequency;
		Bits = System.IntPtr.Size * 8;
		ScreenDpi = Screen.dpi;
		FullScreenWidth = Screen.width;
		FullScreenHeight = Screen.height;
		Manufacturer = Board = Soc = string.Empty;
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass build = new AndroidJavaClass("android.os.Build"))
			{
				Manufacturer = build.GetStatic<string>("MANUFACTURER");
				Board = build.GetStatic<string>("BOARD");
				Soc = build.GetStatic<string>("HARDWARE");
			}
		}

		GPUQuality = GpuMemory >= 1024 || GpuShaderLevel >= 45 ? eGPUQuality.High : GpuMemory >= 512 ? eGPUQuality.Medium : eGPUQuality.Low;
		CPUQuality = CpuCount >= 4 && !LowMemoryDevice() ? eCPUQuality.High : eCPUQuality.Low;

		SetLodsFromQualities();
		SetBufferResolutions();
		SetVSyncCount(Get60Fps() ? 1 : 2);
		yield return WaitForScreenResChange();
	}

	public static bool LowMemoryDevice()
	{
		return Memory > 0 && Memory < LowMemoryMB;
	}

	public static void SetLodsFromQualities()
	{
		eGPUQuality gpu = GPUQualityOverride != eGPUQuality.None ? GPUQualityOverride : GPUQuality;
		eCPUQuality cpu = CPUQualityOverride != eCPUQuality.None ? CPUQualityOverride : CPUQuality;
		if (LowMemoryDevice())
		{
			gpu = eGPUQuality.Low;
		}

		ShaderLod = gpu == eGPUQuality.High ? ShaderLods.HighLod : gpu == eGPUQuality.Medium ? ShaderLods.MidLod : ShaderLods.LowLod;
		EnvLod = gpu == eGPUQuality.Low ? 1 : 0;
		CarLod = gpu == eGPUQuality.High ? 0 : 1;
		CheapCarPhysics = cpu == eCPUQuality.Low;
		ShaderLods.SetLod(ShaderLod);
		ParticleResolutionScale = gpu == eGPUQuality.High ? 1f : 0.5f;
	}

	public static void SetBufferResolutions()
	{
		eScreenRes res = ScreenRes;
		if (res == eScreenRes.Auto)
		{
			eGPUQuality gpu = GPUQualityOverride != eGPUQuality.None ? GPUQualityOverride : GPUQuality;
			res = gpu == eGPUQuality.High ? eScreenRes.High : gpu == eGPUQuality.Medium ? eScreenRes.Medium : eScreenRes.Low;
		}
		ScreenResolutionScale = res == eScreenRes.High ? 1f : res == eScreenRes.Medium ? 0.75f : 0.5f;
		SceneCameraResolutionScale = ScreenResolutionScale;

		int width = Mathf.RoundToInt(FullScreenWidth * ScreenResolutionScale);
		int height = Mathf.RoundToInt(FullScreenHeight * ScreenResolutionScale);
		if (width > 0 && height > 0 && (width != Screen.width || height != Screen.height))
		{
			Screen.SetResolution(width, height, true);
			ScreenResChanging = true;
		}
	}

	// Unity applies a new resolution at the end of a frame.
	public static IEnumerator WaitForScreenResChange()
	{
		if (ScreenResChanging)
		{
			yield return new WaitForEndOfFrame();
			yield return null;
			ScreenResChanging = false;
		}
	}

	public static bool Get60Fps()
	{
		return Settings.GetBool("60Fps", false);
	}

	public static void Set60Fps(bool on)
	{
		Settings.SetBool("60Fps", on);
		Settings.Save();
		SetVSyncCount(on ? 1 : 2);
	}

	public static void SetVSyncCount(int count)
	{
		VSyncCount = count;
		QualitySettings.vSyncCount = count;
		Application.targetFrameRate = 60 / count;
	}

	// Starts measuring the frame rate of a race; AdjustQualityFromAverageRaceFPS() ends it.
	public static void CaptureAverageRaceFPS()
	{
		CaptureStartFrame = Time.frameCount;
		CaptureStartTime = Time.realtimeSinceStartup;
	}

	// Steps the detected GPU quality down if the race ran too slowly (a player's own choice is left alone).
	public static void AdjustQualityFromAverageRaceFPS()
	{
		if (CaptureStartFrame < 0)
		{
			return;
		}
		float seconds = Time.realtimeSinceStartup - CaptureStartTime;
		float fps = seconds > 0f ? (Time.frameCount - CaptureStartFrame) / seconds : 0f;
		CaptureStartFrame = -1;
		if (seconds <= 0f || fps >= MinAverageRaceFPS || GPUQualityOverride != eGPUQuality.None || GPUQuality == eGPUQuality.Low)
		{
			return;
		}
		Debug.LogWarning(Topic.FPS, "Average race FPS {0:0.0} < {1}: lowering GPU quality from {2}", fps, MinAverageRaceFPS, GPUQuality);
		GPUQuality = GPUQuality - 1;
		SetLodsFromQualities();
		SetBufferResolutions();
	}
}
