using System.Collections;
using UnityEngine;

/*
 * Run-time Android permission grantings for important data like location and push notifications.
 *
 * The underlying permissions will need applying for like this:
<!--Request ACCESS_FINE_LOCATION permission to use GPS_PROVIDER location for battery saving-->
<uses-permission android:name="android.permission.ACCESS_FINE_LOCATION"/>
<!--Request ACCESS_COARSE_LOCATION permission to use NETWORK_PROVIDER location as a backup if GPS fails-->
<uses-permission android:name="android.permission.ACCESS_COARSE_LOCATION"/>
 */

/// <summary>
/// All possible Android permissions this can request.
/// </summary>
public enum AndroidPermission
{
	// Keep in sync the corresponding Java Enum
	AccessFineLocation,
	/// <summary>
	/// The integer value, not the name, is what crosses to Java and comes back as PermissionInt, so
	/// inserting a member above another shifts every later value.
	/// </summary>
	WRITE_EXTERNAL_STORAGE
}

/// <summary>
/// Interface to the native AndroidPermissionGranter class.
/// </summary>
/// <remarks>
/// Runs as a singleton in the canvas (and persists between scene loads by default).
/// </remarks>
public class AndroidPermissionGranter : SimpleSingleton<AndroidPermissionGranter>
{
	AndroidJavaClass AndroidPermissionGranterClass;
	AndroidJavaObject Activity;

	/// <summary>
	/// Structure to store JSON-wire-format permission results.
	/// </summary>
	private class PermissionResult
	{
		// Keep JSON keys in sync with those in Java

		// The Java enum value
		public int PermissionInt;

		// Whether it was granted or not
		public bool Granted;

		public override string ToString()
		{
			return string.Format("PermissionInt: {0}, Granted: {1}", PermissionInt, Granted);
		}
	}

	/// <summary>
	/// The permission we're busy indicating.
	/// </summary>
	AndroidPermission Permission;

	/// <summary>
	/// Container for the boxed true/false result, so that the caller can wait for us async.
	/// </summary>
	WrappedValue<bool> Result;

	/// <summary>
	/// If we're already making a permission request.
	/// </summary>
	/// <remarks>
	/// This is in case calls to GrantPermission() come in in parallel - we do not have a big enough native stack at this
	/// point to handle parallel requests, so we serialise them as best we can.
	/// </remarks>
	bool Busy = false;

	/// <summary>
	/// Requests location permission or waits until it is granted.
	/// </summary>
	/// <param name="result">Container to hold the permission result from this coroutine.</param>
	public IEnumerator GrantPermission(WrappedValue<bool> result, AndroidPermission permission)
	{
		// Set us the task of granting android permissions here
		result.Reset();

		// This only warns; the second request still goes ahead once the first one finishes.
		if (Busy)
		{
			Debug.LogWarning(Topic.Android, "Eh? multiple calls to GrantPermission() in parallel!");
		}

		while (Busy)
		{
			yield return null;
		}

		// There is no yield between the wait loop ending and this line, so two waiting coroutines
		// cannot both claim the request.
		Busy = true;

		// Native code will need to know what permission we're requesting and where to put the result
		Permission = permission;
		// CallbackFromJava writes into this shared field, so it must not be replaced until Busy
		// clears.
		Result = result;

		// Trigger the permission request dialog, which will show our custom and toaster message first if needed
		AndroidPermissionGranterClass.CallStatic("grantPermission", Activity, (int)permission);

		// Wait for Java to call back to CallbackFromJava() with a permission result
		while (Busy)
		{
			// If Java never calls back, Busy stays set and this request and every later one wait
			// forever.
			yield return null;
		}
	}

	/// <summary>
	/// Initialise the native Java AndroidPermissionGranter class.
	/// </summary>
	void Awake()
	{
		// CallbackFromJava is reached by GameObject name, so the object is forced to carry the
		// name the native side targets.
		string expectedGameObjectName = "AndroidPermissionGranter";
		if (name != expectedGameObjectName)
		{
			name = expectedGameObjectName;
		}

		AndroidPermissionGranterClass = new AndroidJavaClass("com.zenvalia.racingnext.PermissionGranter");
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		Activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
	}

	/// <summary>
	/// Receives the results of a permission request from Java.
	/// </summary>
	/// <param name="message">JSON wire format array such as [{"PermissionInt":0,"Granted":true}].</param>
	void CallbackFromJava(string message)
	{
		// Entries for other permissions are ignored. If none matches, Result keeps its reset
		// value.
		PermissionResult[] permissions = LitJson.JsonMapper.ToObject<PermissionResult[]>(message);

		foreach (PermissionResult permission in permissions)
		{
			if (permission.PermissionInt == (int)Permission)
			{
				Result.Set(permission.Granted);
			}
		}

		// Busy is cleared even when no entry matched, so waiters are always released.
		Busy = false;
	}
}
