/*
 * Averages the RGB of every skip-th pixel of a texture and returns an opaque colour.
 */
using UnityEngine;
using UnityEngine.UI;

public static class Texture2DExtensions
{
	public static Color GetAverageImageColour( this Texture2D texture, int skip = 10 )
	{
		// Forcing skip to at least 1 keeps the loop index advancing.
		skip = Mathf.Max( 1, skip );
		float r = 0, g = 0, b = 0, n = 0;
		var pixels = texture.GetPixels();
		for (var i = 0; i < pixels.Length; i += skip)
		{
			var pixel = pixels[i];
			r += pixel.r;
			g += pixel.g;
			b += pixel.b;
			n += 1;
		}
		return new Color( r / n, g / n, b / n, 1 );
	}
}
