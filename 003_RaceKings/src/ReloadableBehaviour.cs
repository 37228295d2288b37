using System;
using UnityEngine;

// A behaviour told when it first loads, and again when it comes back after its scripts were reloaded
// (the loaded mark is serialized and survives a reload; the running mark is not and does not).
public abstract class ReloadableBehaviour : MonoBehaviour
{
	[SerializeField, HideInInspector]
	private bool FirstLoadDone;
	[NonSerialized]
	private bool Running;

	protected abstract void OnFirstLoad();
	protected abstract void OnReload();

	protected virtual void OnEnable()
	{
		if (Running)
		{
			return;
		}
		Running = true;
		if (FirstLoadDone)
		{
			OnReload();
		}
		else
		{
			FirstLoadDone = true;
			OnFirstLoad();
		}
	}
}
