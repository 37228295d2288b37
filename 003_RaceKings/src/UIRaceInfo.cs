/*
 * Drives the two-car race HUD: lap counter, first or second place, the gap to the opponent and a
 * speed readout. Init stores the cars and sets the cached values to -1, so the first Update writes
 * every text. Update does nothing until Init has set a car, and stops again once Destroy clears
 * it. Each Update method compares against its cached value and touches the UI only when that value
 * changes.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class UIRaceInfo : MonoBehaviour
{
	public Text				Speedo;
	public Text				CurrentLapDisplay;
	public Text				TotalLapsDisplay;
	public GameObject		LeftPanel;
	public Text				Pos, PosSuffix;
	public Image			Panel;
	public Image			Arrow;
	public TextFloat		DeltaDistance;
	public Image			ChequeredFlag;
	public Color			WinningColor, LosingColor;

	private CarController	Car;
	private CarController	AICar;
	private int				CurrentLaps;
	private int				TotalLaps;
	private int				CurrentPos;
	private float			CurrentDeltaDist;
	private int				CurrentSpeed;
	private string			FirstSuffix;
	private string			SecondSuffix;
	/// <summary>
	/// Mirrors the gameObject's active state as set by Show.
	/// </summary>
	private bool			Visible;

	public void Init(CarController car, CarController aiCar, int totalLaps)
	{
		Car			= car;
		AICar		= aiCar;

		TotalLaps	= totalLaps;
		TotalLapsDisplay.text	= totalLaps.ToString();

		// -1 makes the first Update write the lap, position and speed texts.
		CurrentLaps	= -1;
		CurrentPos	= -1;
		CurrentSpeed= -1;

		FirstSuffix	= Language.Get("TEXT_FIRST_SUFFIX");
		SecondSuffix= Language.Get("TEXT_SECOND_SUFFIX");

		DeltaDistance.SuffixText = Language.Get("TEXT_METRES_SUFFIX");

		LeftPanel.SetActive(true);
		LeftPanel.GetComponent<CanvasGroup>().alpha = 1;
		ChequeredFlag.gameObject.SetActive(false);

		// Visible is forced to true first so that Show(false) passes its comparison and actually
		// deactivates the object.
		Visible = true;
		Show(false);
	}

	public void Destroy()
	{
		Car = null;
		AICar = null;
	}

	public void Show(bool show)
	{
		if(show != Visible)
		{
			Visible = show;

			gameObject.SetActive(show);
		}
	}

	public void FadeOutOpponentDistance()
	{
		CanvasGroup panelCanvasGroup = LeftPanel.GetComponent<CanvasGroup>();
		// Fades the panel out over one second, and the panel is deactivated only on the call where
		// t equals 1.
		new CoroutineLoop(duration: 1.0f, loop: delegate(float t)
		{
			panelCanvasGroup.alpha = 1 - t;
			
			if (t == 1)
			{
				LeftPanel.SetActive(false);
			}
		}).Start();
	}

	private void Update()
	{
		if(Car == null) return;

		PhaseTimer.UpdateStart("UIRaceInfo");
		UpdateLapText();
		UpdatePosTextAndDelta();
		UpdateDebugSpeedo();
		PhaseTimer.UpdateStop("UIRaceInfo");
	}

	private void UpdateLapText()
	{
		// The shown lap is one-based and capped at the total; with TotalLaps 3 and LapCount 3,
		// laps is 2 and the text reads "3".
		int laps = Mathf.Min(Car.LapCount, TotalLaps - 1);
		if (laps != CurrentLaps)
		{
			CurrentLaps = laps;
			CurrentLapDisplay.text = (laps + 1).ToString();
		}
	}

	private void UpdatePosTextAndDelta()
	{
		// The sign of delta decides the position, with zero or more counting as first, and with no
		// AI car delta is 0, so the player shows as first.
		float delta = AICar == null ? 0.0f : Car.CalculateDistanceTo(AICar);

		//calculate the new distance
		float newDeltaDist = (float)System.Math.Round( Mathf.Abs( delta ), 1 );

		//Only update if changed
		if (newDeltaDist != CurrentDeltaDist)
		{
			//Apply the new delta
			CurrentDeltaDist = newDeltaDist;

			//Display the new delta
			DeltaDistance.SetValue(CurrentDeltaDist);
		}

		int pos = (delta >= 0.0f ? 1 : 2);

		if(pos != CurrentPos)
		{
			CurrentPos			= pos;

			Pos.text			= pos.ToString();
			PosSuffix.text		= pos == 1 ? FirstSuffix : SecondSuffix;
			Color colour		= pos == 1 ? WinningColor : LosingColor;
			Panel.color			= colour;
			// Flips the arrow vertically when the player is second.
			Arrow.rectTransform.localScale = new Vector3(1, pos == 1 ? 1 : -1, 1);
		}
	}

	private void UpdateDebugSpeedo()
	{
		// The speed text is recalculated only while the readout is active in the hierarchy.
		if (Car != null && Speedo.gameObject.activeInHierarchy)
		{
			int speed = Mathf.FloorToInt(Car.SpeedMPH);
			if (speed != CurrentSpeed)
			{
				CurrentSpeed = speed;
				Speedo.text = System.String.Format("{0}<size=50> MPH</size>", speed);
			}
		}
	}
}
