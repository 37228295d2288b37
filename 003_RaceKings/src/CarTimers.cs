/*
 * Holds a car's timer timestamps as Unix seconds and gives each one a debug-panel date editor. The
 * editor finds the owned car whose Timers object is this instance to get its variant id. On an
 * edit it sends the new timestamp to the server, keyed by the field's name. The field is set and
 * the profile saved only in the server callback.
 */
using System;
using GameSparks.Api.Responses;
using UnityEngine;


[DebuggableClass(DebugPanelFlags.None)]
public class CarTimers
{
	[DebugEdit(typeof(DebugCarTimerTimestamp))]
	public int ServiceCompletionTime;

	[DebugEdit(typeof(DebugCarTimerTimestamp))]
	public int GhostCarRemovalTime;

	[DebugEdit(typeof(DebugCarTimerTimestamp))]
	public int SaleTimeRemaining;

	public override string ToString()
	{
		return string.Format("Service Completion: {0}, Ghost Removal Time: {1}, Personal Sale Time Remaining: {2}, ",
			ServiceCompletionTime.FromUnixTimestamp(), GhostCarRemovalTime.FromUnixTimestamp(), SaleTimeRemaining.FromUnixTimestamp());
	}
}


public class DebugCarTimerTimestamp : DebugMember<CarTimers, DebugCarTimerTimestamp.Data, int>
{
	static GUIStyle Unsynchronised;


	public class Data
	{
		public string VariantId;
		public int TargetValue;
	}


	public DebugCarTimerTimestamp(System.Reflection.MemberInfo member) : base(member) { }


	/// <summary>
	/// A zero timestamp shows "(none)" and can't be edited. TargetValue holds the last edited time,
	/// so while it differs from the field's value the editor is drawn magenta.
	/// </summary>
	override protected bool Edit(CarTimers instance, Data data, ref int value)
	{
		GuiInit();

		if (value == 0)
		{
			GUILayout.Label("(none)");
			return false;
		}

		var dateTime = data.TargetValue.FromUnixTimestamp();

		GUIStyle style = value == data.TargetValue ? GUI.skin.label : Unsynchronised;
		if (!DebugDateTime.Edit(ref dateTime, style))
			return false;

		data.TargetValue = dateTime.ToUnixTimestamp();

		MongzsAwesomeServerHacks.SetCarTimer(
			data.VariantId, Member.Name, data.TargetValue,
			delegate (LogEventResponse response)
			{
				Member.SetValue(instance, data.TargetValue);
				ProfileManager.PlayerProfile.Save();
			});

		return false;
	}


	/// <summary>
	/// Throws if no owned car holds this exact CarTimers object, since without a variant id no
	/// server call can be made.
	/// </summary>
	override protected Data MakeData(CarTimers instance, int value)
	{
		foreach (Car car in ProfileManager.PlayerProfile.OwnedCars)
		{
			CarInventoryInstance carInventoryInstance = car.CarInstance;
			if (carInventoryInstance.Timers == instance)
			{
				var data = new Data();
				data.VariantId = carInventoryInstance.Item.CarVariantID;
				data.TargetValue = value;
				return data;
			}
		}

		throw
			Debug.Exception("Didn't find {0} in profile cars", ValueUtils.ToString(instance));
	}


	static void GuiInit()
	{
		if (Unsynchronised != null)
			return;

		Unsynchronised = GUI.skin.label.Colourise(Color.magenta);
	}
}
