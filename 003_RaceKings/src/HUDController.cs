/*
 * Holds HUD values as static properties shared across the program, with no per-instance state. The
 * angle colour starts as red.
 */
using UnityEngine;

public class HUDController
{
	public static int score { get; set; }
	public static int speed { get; set; }
	public static int revs { get; set; }
	public static int maxSpeed { get; set; }
	public static float angle { get; set; }
	public static float maxAngle { get; set; }

	private static Color actualAngleColour = Color.red;
	public static Color angleColour {
		get { return actualAngleColour; }
		set
		{
			actualAngleColour = value;
		}
	}
}
