/*
 * Reports whether a canvas is a root canvas and no ancestor transform has a Canvas.
 */
using UnityEngine;

public static class UICanvasExtensions
{
	public static bool isReallyRootCanvas( this Canvas canvas )
	{
		if(!canvas.isRootCanvas)
			return false;

		var t = canvas.transform.parent;
		while ( t != null ) 
		{
			if(t.GetComponent<Canvas>() != null)
				return false;
			t = t.parent;
		}

		return true;
	}
}
