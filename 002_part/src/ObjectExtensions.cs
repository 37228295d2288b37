using UnityEngine;

public static class ObjectExtensions
{
	/// <summary>
	/// Destroy the object as soon as possible.
	/// </summary>
	/// <param name="obj">Object to destroy.</param>
	public static void DestroyASAP( this UnityEngine.Object obj )
	{
		// Object.Destroy defers the actual destruction until the end of the current frame, so the
		// object can still be used until then.
		UnityEngine.Object.Destroy( obj );
	}

	/// <summary>
	/// Finds the object of type.
	/// </summary>
	/// <returns>The object of type.</returns>
	/// <param name="warnIfNone">If set to <c>true</c> will warn if none.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T FindObjectOfType<T>(bool warnIfNone = true) where T : UnityEngine.Object
	{
		// Null when nothing matches. With several matches an error is logged but the first one is
		// still returned.
		T[] objects = UnityEngine.Object.FindObjectsOfType<T>();
		if (objects.Length < 1)
		{
			if (warnIfNone)
			{
				Debug.LogWarning( "Looking for object of type: {0} in scene, but could not find any", typeof( T ) );
			}
			return null;
		}
		if (objects.Length > 1)
		{
			Debug.LogError( "Looking for object of type: {0} in scene, but found too many: {1}", typeof( T ), objects.Length );
		}
		return objects[0];
	}
}
