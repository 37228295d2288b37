/*
 * Holds a car's per-instance state and adds a debug-panel slider for its durability. The slider
 * finds the owned car whose Status is this exact object to get its variant id, then sends each new
 * value to the server. Durability is written locally and the profile saved only in the server
 * callback. Until then the number is drawn magenta.
 */
using GameSparks.Api.Responses;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;


[DebuggableClass(DebugPanelFlags.ShowAllPublicFields)]
public class CarStatus
{
	public CarUpgradeStatus CarUpgradeStatus;
	public CarUpgradeStatusDeliveries CarUpgradeStatusDeliveries;
	public bool RacingWithWTELaps;
	public int LastWTELapTime;
	public int NumServicesDone;

	[DebugEdit(typeof(DebugCarDurability))]
	public int Durability;

	public int MaxDurability;

	public int PercentageOwned;

	public override string ToString()
	{
		return string.Format("CarUpgradeStatus: {0}, CarUpgradeStatusDeliveries: {1}, Durability: {2}/{3}",
			CarUpgradeStatus, CarUpgradeStatusDeliveries, Durability, MaxDurability);
	}
}


public class DebugCarDurability : DebugMember<CarStatus, DebugCarDurability.Data, int>
{
	static GUIStyle Unsynchronised;


	public class Data
	{
		public int LocalValue;
		public string VariantId;
	}


	public DebugCarDurability(MemberInfo member) : base(member) { }


	/// <summary>
	/// The match is by reference, so a CarStatus not attached to any owned car leaves variantId
	/// null and trips the assert.
	/// </summary>
	override protected Data MakeData(CarStatus instance, int value)
	{
		string variantId = null;
		foreach (Car car in ProfileManager.PlayerProfile.OwnedCars)
		{
			CarInventoryInstance carInventoryInstance = car.CarInstance;
			if (carInventoryInstance.Status == instance)
			{
				variantId = carInventoryInstance.Item.CarVariantID;
				break;
			}
		}

		Debug.AssertNotEqual(variantId, null, "value");

		var data = new Data();
		data.LocalValue = value;
		data.VariantId = variantId;
		return data;
	}


	/// <summary>
	/// The slider runs from 0 to MaxDurability, and LocalValue tracks the last value sent. Moving
	/// it from 40 to 55 sends 55 once and shows it magenta until the callback sets Durability to
	/// 55. The method returns false because the field changes only in that callback.
	/// </summary>
	override protected bool Edit(CarStatus instance, Data data, ref int value)
	{
		GuiInit();

		using (new GuiHorizontal())
		{
			int newValue = 0;

			using (new GuiVertical())
			{
				GUILayout.Space(12);

				newValue = (int)GUILayout.HorizontalSlider(
					data.LocalValue, 0, instance.MaxDurability);
			}

			if (newValue != data.LocalValue)
			{
				MongzsAwesomeServerHacks.SetCarDurability(data.VariantId, newValue,
				delegate (LogEventResponse response)
				{
					instance.Durability = newValue;
					ProfileManager.PlayerProfile.Save();
				});

				data.LocalValue = newValue;
			}

			GUIStyle style = data.LocalValue != instance.Durability
				? Unsynchronised : GUI.skin.label;

			GUILayout.Label(data.LocalValue.ToString(), style, GUILayout.Width(50f));
		}

		return false;
	}


	/// <summary>
	/// The style is built once, on the first Edit call, since it reads GUI.skin while drawing.
	/// </summary>
	void GuiInit()
	{
		if (Unsynchronised != null)
			return;

		Unsynchronised = GUI.skin.label.Colourise(Color.magenta);
	}
}
