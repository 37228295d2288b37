/*
 * Editor tool that walks the loaded TrackData objects and the DriftZone components beneath them,
 * either rewriting apex speeds or reporting inconsistent ones. Update polls two inspector toggles:
 * ticking Activate runs the rewrite pass and ticking Check runs the report pass. Each toggle is
 * cleared after one run, so a pass happens once per tick. Both passes collect zones through
 * GetDriftZonesFromTrack.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// ExecuteInEditMode lets Update run in the editor, which is what makes the toggles respond outside
/// play mode.
/// </summary>
[ExecuteInEditMode]
public class DriftZoneUtility : MonoBehaviour 
{
	public bool Activate = false;
	public bool Check = false;
	private void Update()
	{
		if(Activate)
		{
			ExecuteAction();
			Activate = false;
		}

		if(Check) {
			ExecuteCheck();
			Check = false;
		}
	}

	private void ExecuteAction()
	{
		// FindObjectsOfTypeAll also returns inactive objects and loaded assets, not only active
		// scene objects.
		List<TrackData> AllTracks = Resources.FindObjectsOfTypeAll<TrackData>().ToList();
		
		foreach(TrackData T in AllTracks)
		{
			List<DriftZone> DriftZones = GetDriftZonesFromTrack(T);
			
			for(int D=0; D<DriftZones.Count; ++D)
			{
				FixDriftZone(DriftZones[D], T);
			}
		}
	}

	private void ExecuteCheck()
	{
		List<TrackData> AllTracks = Resources.FindObjectsOfTypeAll<TrackData>().ToList();
		string message = string.Empty;

		foreach (TrackData T in AllTracks)
		{
			List<DriftZone> DriftZones = GetDriftZonesFromTrack(T);

			for (int D = 0; D < DriftZones.Count; ++D)
			{
				message += CheckDriftZone(DriftZones[D], T);
			}
		}

		// One warning carries every message, and it is logged even when no zone failed, in which
		// case its text is empty.
		Debug.LogWarning(message);
	}

	/// <summary>
	/// Inactive children are skipped by default, so zones on inactive objects are neither fixed nor
	/// checked.
	/// </summary>
	private List<DriftZone> GetDriftZonesFromTrack(TrackData Track)
	{
		return Track.gameObject.GetComponentsInChildren<DriftZone>().ToList();
	}
	
	private void FixDriftZone(DriftZone d, TrackData t)
	{	
		float ApexMaxEntrySpeed = d.ApexMaxEntrySpeed;
		float ApexMaxExitSpeed = d.ApexMaxExitSpeed;
		// Entry and exit speeds are written back unchanged, and only ApexSpeed changes, becoming
		// the entry speed; e.g. entry 40 and exit 35 give apex 40, and the error below fires.
		float ApexSpeed = ApexMaxEntrySpeed;

		// Set them on the drift zone
		d.ApexMaxEntrySpeed = ApexMaxEntrySpeed;
		d.ApexMaxExitSpeed = ApexMaxExitSpeed;
		d.ApexSpeed = ApexSpeed;

		if(ApexMaxExitSpeed < ApexSpeed)
		{
			Debug.LogError("Exit Speed is less than Apex speed in track " + t.name + " " + d.name + string.Empty);
		}
	}

	private string CheckDriftZone(DriftZone d, TrackData t)
	{
		string message = string.Empty;
		
		float ApexMaxEntrySpeed = d.ApexMaxEntrySpeed;
		float ApexMaxExitSpeed = d.ApexMaxExitSpeed;
		float ApexSpeed = d.ApexSpeed;
		
		// AP speed should be less than or the same as the other two.
		if(ApexMaxExitSpeed < ApexSpeed || ApexMaxExitSpeed < ApexMaxEntrySpeed)
			message = t.name + ": " + d.name + " has a slow Exit speed (" + ApexMaxEntrySpeed + "|" + ApexSpeed + "|" + ApexMaxExitSpeed + ")\n";

		return message;
	}
}
