/*
 * Each frame shows Replacement when the screen is taller than ReplacementHeight pixels, and the
 * Image's own sprite otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageTextureSwitcher : MonoBehaviour {

	public Sprite Replacement;
	public int ReplacementHeight = 640;

	Image Image;

	void Awake()
	{
		Image = gameObject.GetComponent<Image>();
	}

	// Update is called once per frame
	void Update()
	{
		if (Screen.height > ReplacementHeight)
		{
			Image.overrideSprite = Replacement;
		}
		else
		{
			Image.overrideSprite = null;
		}
	}
}
