using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Records, frame by frame, how far the two cars have got, and mails the table to the developers.
public class FrameTimes
{
	private const string MailTo = "mailto:?subject={0}&body={1}";

	private CarController PlayerCarController;
	private CarController OpponentCarController;
	private readonly List<string> Frames = new List<string>();

	public FrameTimes(CarController playerCarController, CarController opponentCarController)
	{
		PlayerCarController = playerCarController;
		OpponentCarController = opponentCarController;
	}

	public void SetPlayerCarController(CarController controller)
	{
		PlayerCarController = controller;
	}

	public void RecordFrame()
	{
		Frames.Add(string.Format("{0},{1:F4},{2},{3}", Time.frameCount, Time.deltaTime, Describe(PlayerCarController), Describe(OpponentCarController)));
	}

	public void EmailFrameTimes()
	{
		StringBuilder body = new StringBuilder("frame,dt,player time,player distance,opponent time,opponent distance\n");
		foreach (string frame in Frames)
		{
			body.AppendLine(frame);
		}

		Debug.Log(Topic.Performance, "Frame times: {0} frames", Frames.Count);
		Application.OpenURL(string.Format(MailTo, System.Uri.EscapeDataString("Frame times"), System.Uri.EscapeDataString(body.ToString())));
		Frames.Clear();
	}

	private static string Describe(CarController controller)
	{
		if (controller == null)
		{
			return ",";
		}

		return string.Format("{0:F4},{1:F3}", controller.CumulativeLapTime, controller.SplineDistance);
	}
}
