using UnityEngine;

// Base of the game's own laid-out UI pieces (tiles and their container): their rect and its size.
public abstract class UiBehaviour : MonoBehaviour
{
	private RectTransform CachedRectTransform;

	public RectTransform rectTransform
	{
		get
		{
			if (CachedRectTransform == null)
			{
				CachedRectTransform = transform as RectTransform;
			}
			return CachedRectTransform;
		}
	}

	public float width
	{
		get { return rectTransform.rect.width; }
	}

	public float height
	{
		get { return rectTransform.rect.height; }
	}

	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
	}
}
