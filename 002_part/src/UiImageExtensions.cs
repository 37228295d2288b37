using UnityEngine;
using UnityEngine.UI;

public static class UiImageExtensions
{
	/// <summary>
	/// Sets the position of the image, as a world position.
	/// </summary>
	/// <param name="image">Image.</param>
	/// <param name="position">World position.</param>
	public static void SetPosition( this Image image, Vector3 position )
	{
		// This is a world position, so the parent's offset does not apply.
		var rect = image.transform as RectTransform;
		rect.position = position;
	}

	/// <summary>
	/// Sets the rotation of the image, as a world rotation.
	/// </summary>
	/// <param name="image">Image.</param>
	/// <param name="rotation">World rotation.</param>
	public static void SetRotation( this Image image, Vector3 rotation )
	{
		var rect = image.transform as RectTransform;
		// Euler angles in degrees, applied as a world rotation.
		rect.rotation = Quaternion.Euler( rotation );
	}

	/// <summary>
	/// Sets the scale of the image.
	/// </summary>
	/// <param name="image">Image.</param>
	/// <param name="scale">Scale.</param>
	public static void SetScale( this Image image, Vector3 scale )
	{
		var rect = image.transform as RectTransform;
		// Local scale, so any parent scaling still applies on top.
		rect.localScale = scale;
	}
}
