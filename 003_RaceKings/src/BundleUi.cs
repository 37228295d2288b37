/*
 * Drives the bundle loading overlay. Each frame it refreshes the optional manifest and cache debug
 * text, and while progress is shown it also updates the pending download count and two progress
 * values on the progress image's material.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BundleUi : MonoBehaviour {

	[SerializeField] private CanvasGroup Group;
	[SerializeField] private Text        CacheInfo;
	[SerializeField] private Text        ManifestInfo;
	[SerializeField] private Fader       ProgressFader;
	[SerializeField] private Text        CountText;

	/// <summary>
	/// Material of the Image on ProgressFader; its "_Inner" and "_Outer" floats receive the current
	/// and the overall download progress.
	/// </summary>
	private Material ProgressMaterial;
	private bool     ShowManifestInfo;
	private bool     ShowCacheInfo;
	private bool     UpdateProgress;

	public float Alpha {
		get { return Group.alpha; }
		set { Group.alpha = value; }
	}

	public void HideBundleDebug() {
		ShowManifestInfo = false;
	}

	public void HideCacheDebug() {
		ShowCacheInfo    = false;
	}

	public void ShowProgress() {
		UpdateProgress = true;
		ProgressFader.StartFade(1, 0);
	}

	public void HideProgress() {
		// Runs one final refresh so that the latest count and progress reach the display before
		// updates stop.
		Update();
		UpdateProgress = false;
		ProgressFader.StartFade(0, 0);
	}

	public void ShowDetails() {}

	void Awake() {
		ProgressFader.SetAlpha(0);
		// Debug text appears only in debug builds with ShowStartupDebug set, and the Hide methods
		// can turn each part off later.
		var debugInfo = Debug.isDebugBuild && BundleManagerOptions.ShowStartupDebug;
		ShowManifestInfo = debugInfo;
		ShowCacheInfo    = debugInfo;
		ProgressMaterial = ProgressFader.GetComponent<Image>().material;
	}

	void Update() {
		ManifestInfo.text = ShowManifestInfo ? BundleManager.DebugText()    : string.Empty;
		   CacheInfo.text = ShowCacheInfo    ? GetCacheInfo()            : string.Empty;
		if (!UpdateProgress) {
			return;
		}
		CountText.text = BundleManager.PendingDownloads.ToString();
		var innerProgress = BundleManager.CurrentDownloadProgress;
		ProgressMaterial.SetFloat("_Inner", innerProgress);
		var outerProgress = BundleManager.OverallDownloadProgress;
		ProgressMaterial.SetFloat("_Outer", outerProgress);
	}

	private string GetCacheInfo() {
		// Occupied space is read only once Caching.ready is true; until then a placeholder is
		// shown.
		var inUse = Caching.ready ? ByteUtils.SizeString(Caching.spaceOccupied) :  "<not ready>";
		return string.Format("{0}: {1}", BundleDownloadCache.CachePath, inUse);
	}

	string FormatTimeSpan(TimeSpan time) {
		return string.Format("{0}d {1:D2}h {2:D2}m {3:D2}s", time.Days, time.Hours, time.Minutes, time.Seconds);
	}

}
