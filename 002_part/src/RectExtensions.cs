using UnityEngine;

public static class RectExtensions
{
	/// <summary>
	/// Intersect two Rects.
	/// </summary>
	/// <param name="source">Source.</param>
	/// <param name="clip">Clip.</param>
	public static Rect Clip( this Rect source, Rect clip )
	{
		// Each edge is clamped into the clip range, so width and height never go negative for a
		// valid clip. E.g. source x 0..10 with clip 5..20 gives 5..10, and source 30..40 gives
		// zero width at x 20.
		float xMin = Mathf.Max( Mathf.Min( source.xMin, clip.xMax ), clip.xMin );
		float xMax = Mathf.Min( Mathf.Max( source.xMax, clip.xMin ), clip.xMax );
		float yMin = Mathf.Max( Mathf.Min( source.yMin, clip.yMax ), clip.yMin );
		float yMax = Mathf.Min( Mathf.Max( source.yMax, clip.yMin ), clip.yMax );

		return new Rect( xMin, yMin, xMax - xMin, yMax - yMin );
	}

	/// <summary>
	/// Create the union of two Rects.
	/// </summary>
	/// <param name="rect">Rect.</param>
	/// <param name="other">Rect to combine with.</param>
	public static Rect Extend( this Rect rect, Rect other )
	{
		// This is the bounding box, so any gap between the rects is included: x 0..2 and 5..6 give
		// 0..6.
		var xMin = Mathf.Min( rect.xMin, other.xMin );
		var xMax = Mathf.Max( rect.xMax, other.xMax );
		var yMin = Mathf.Min( rect.yMin, other.yMin );
		var yMax = Mathf.Max( rect.yMax, other.yMax );

		return new Rect( xMin, yMin, xMax - xMin, yMax - yMin );
	}

	/// <summary>
	/// Offset the specified rect by the specified amount.
	/// </summary>
	/// <param name="rect">Rect.</param>
	/// <param name="x">x offset</param>
	/// <param name="y">y offset</param>
	public static Rect Offset( this Rect rect, float x, float y )
	{
		return new Rect( rect.x + x, rect.y + y, rect.width, rect.height );
	}

	/// <summary>
	/// Scale the specified rect by the specified amount.
	/// </summary>
	/// <param name="rect">Rect.</param>
	/// <param name="scale">Scale.</param>
	public static Rect Scale( this Rect rect, float scale )
	{
		// Position is scaled too, so the rect also moves relative to the origin.
		return new Rect( rect.x * scale, rect.y * scale, rect.width * scale, rect.height * scale );
	}

	/// <summary>
	/// Shrink the specified rect by the specified amount.
	/// </summary>
	/// <param name="rect">Rect.</param>
	/// <param name="offset">Offset.</param>
	public static Rect Shrink( this Rect rect, float offset )
	{
		// Insets every side, so the size shrinks by twice the offset. An offset above half the
		// size gives a negative width or height.
		return new Rect( rect.x + offset, rect.y + offset, rect.width - offset * 2, rect.height - offset * 2 );
	}
}
