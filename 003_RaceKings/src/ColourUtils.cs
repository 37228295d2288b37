using UnityEngine;

public static class ColourUtils
{
	// Hue, saturation and value all in 0..1.
	public static Color HsvToRgb(float hue, float saturation, float value)
	{
		float h = (hue - Mathf.Floor(hue)) * 6f;
		int sector = (int)h;
		float f = h - sector;
		float p = value * (1f - saturation);
		float q = value * (1f - saturation * f);
		float t = value * (1f - saturation * (1f - f));
		switch (sector)
		{
			case 0: return new Color(value, t, p);
			case 1: return new Color(q, value, p);
			case 2: return new Color(p, value, t);
			case 3: return new Color(p, q, value);
			case 4: return new Color(t, p, value);
			default: return new Color(value, p, q);
		}
	}
}
