/*
 * Places an opponent marker inside a legal area of the parent canvas and shows edge arrows when
 * the marker is pushed against that area's edges. OnEnable works out LegalExtents from the screen
 * corners and the SafeArea offsets, hides the marker at once and fills in the name.
 * SetScreenPosition converts a screen point into the parent's local space and passes it to
 * SetPosition, which clamps the point and chooses the arrows. Show fades a CanvasGroup, either
 * instantly or through SmoothShow, which also records the flag that IsVisible returns. OnEnable
 * has to run before SetPosition, because it sets RectXform and LegalExtents.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIOpponentMarker : MonoBehaviour
{
	[SerializeField]
	private Image		Avatar;
	[SerializeField]
	private Slider		LeftArrow;
	[SerializeField]
	private Slider		BottomArrow;
	[SerializeField]
	private Slider		RightArrow;
	[SerializeField]
	private UIDistanceDisplay Distance;
	[SerializeField]
	private Text		PlayerName;
	[SerializeField]
	private int		MaxDisplayedNameLength	= 12;

	[SerializeField]
	private float		TransitionTime		= 0.25f;

	[SerializeField]
	private RectTransform	SafeArea;

	private Canvas		Canvas;
	private RectTransform	RectXform;
	/// <summary>
	/// Area in canvas-local units that the marker must stay within, set in OnEnable.
	/// </summary>
	private Rect		LegalExtents;

	private bool		Visible	= false;

	void OnEnable()
	{
		Canvas		= GetComponentInParent<Canvas>();
		RectXform	= GetComponent<RectTransform>();

		Vector2 VisibilityOfOrigin;
		Vector2 VisibilityOfTopRight;

		// Maps the screen's bottom-left corner (0,0) and top-right corner into canvas-local space,
		// and the resulting rect is used only if both conversions succeed.
		bool VisibilityOfOriginValid = RectTransformUtility.ScreenPointToLocalPointInRectangle(Canvas.GetComponent<RectTransform>(), Vector2.zero, Canvas.worldCamera, out VisibilityOfOrigin);

		VisibilityOfOriginValid &= RectTransformUtility.ScreenPointToLocalPointInRectangle(Canvas.GetComponent<RectTransform>(), new Vector2(Screen.width, Screen.height), Canvas.worldCamera, out VisibilityOfTopRight);

		if(VisibilityOfOriginValid)
		{
			LegalExtents	= new Rect(VisibilityOfOrigin, (VisibilityOfTopRight - VisibilityOfOrigin));
		}
		else
		{
			// screen space overlay can't work this way
			LegalExtents	= Canvas.pixelRect;
		}

		// SafeArea offsets are added as they are, so a negative offsetMax pulls an edge inward;
		// for example, xMax 960 with offsetMax.x -40 becomes 920.
		LegalExtents.xMin	+= SafeArea.offsetMin.x;
		LegalExtents.xMax	+= SafeArea.offsetMax.x;
		LegalExtents.yMin	+= SafeArea.offsetMin.y;
		LegalExtents.yMax	+= SafeArea.offsetMax.y;

		// Hides the marker instantly, which leaves Visible unchanged, so IsVisible reports false
		// until SmoothShow runs.
		Show(false, true);

		if(PlayerName != null)
		{
			string OpponentName = RaceInfo.OpponentName;
			// A long name keeps MaxDisplayedNameLength-2 characters and adds "...", so a limit of
			// 12 gives 10 letters plus three dots.
			if(OpponentName.Length > MaxDisplayedNameLength)
				OpponentName = OpponentName.Substring(0, MaxDisplayedNameLength - 2) + "...";

			PlayerName.text = OpponentName;
		}
	}

	public void SetAvatar(Sprite portrait)
	{
		Avatar.sprite	= portrait;
	}

	/// <summary>
	/// x is treated as the marker's centre, since clamping uses half the width, and y as its bottom
	/// edge, since the full height is added above it.
	/// </summary>
	public void SetPosition(Vector3 position)
	{
		bool	OffLeft		= false;
		bool	OffRight	= false;
		bool	OffBottom	= false;

		// clamp the marker to content safe space
		if((position.x - RectXform.rect.width / 2.0f) < LegalExtents.xMin)
		{
			OffLeft		= true;
			position.x	= LegalExtents.xMin + RectXform.rect.width / 2.0f;
		}
		if((position.x + RectXform.rect.width / 2.0f) > LegalExtents.xMax)
		{
			OffRight	= true;
			position.x	= LegalExtents.xMax - RectXform.rect.width / 2.0f;
		}
		if(position.y < LegalExtents.yMin)
		{
			OffBottom	= true;
			position.y	= LegalExtents.yMin;
		}
		// Clamping at the top sets no arrow flag, so the fallback below shows the bottom arrow.
		if((position.y + RectXform.rect.height) > LegalExtents.yMax)
		{
			position.y	= LegalExtents.yMax;
			position.y	= position.y - RectXform.rect.height;
		}

		// The bottom edge takes priority over the sides, so at most one arrow is ever active.
		if(OffBottom)
		{
			OffLeft		= false;
			OffRight	= false;
		}

		// A marker that is unclamped or clamped only at the top still shows the bottom arrow.
		if(OffLeft || OffRight || OffBottom)
		{
			// do nothing - leave existing arrow visibility
		}
		else
		{
			// In front? display bottom arrow
			OffBottom	= true;
		}

		// turn on arrows where necessary
		LeftArrow.gameObject.SetActive(OffLeft);
		RightArrow.gameObject.SetActive(OffRight);
		BottomArrow.gameObject.SetActive(OffBottom);

		// Arrow slider values are the clamped position as a fraction of the legal area; for
		// example, x = xMin + width/4 gives 0.25.
		float VerticalArrowPosition	= ((position.y - LegalExtents.yMin) / (LegalExtents.height));
		float HorizontalArrowPosition	= ((position.x - LegalExtents.xMin) / (LegalExtents.width));

		// position the arrows
		LeftArrow.value		= VerticalArrowPosition;
		RightArrow.value	= VerticalArrowPosition;
		BottomArrow.value	= HorizontalArrowPosition;

		// position the marker
		transform.localPosition	= position;
	}

	/// <summary>
	/// If the point cannot be converted into the parent's space, it is dropped and the marker stays
	/// where it was; z is ignored.
	/// </summary>
	public void SetScreenPosition(Vector3 position)
	{
		// caveat: this isn't strictly correct and can result in errors due to rasterisation
		//         it's visually "good enough" for its purpose (very small distance => very small error)
		Vector2	LocalPoint;
		if(RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), new Vector2(position.x, position.y), Canvas.worldCamera, out LocalPoint))
		{
			// worldCamera is used regardless of canvas type because it's responsible for the its drawing
			SetPosition(new Vector3(LocalPoint.x, LocalPoint.y));
		}
	}

	/// <summary>
	/// The immediate path only sets alpha, while the smooth path also updates the Visible flag.
	/// </summary>
	public void Show(bool visible, bool immediate = false)
	{
		if(immediate)
		{
			gameObject.GetComponent<CanvasGroup>().alpha	= (visible ? 1 : 0);
		}
		else
		{
			StartCoroutine(SmoothShow(visible));
		}
	}

	public void SetDistance(float distance)
	{
		Distance.SetDistance(distance);
	}

	/// <summary>
	/// The fade always starts from fully hidden or fully shown, not from the current alpha, and
	/// advances by deltaTime. The alpha is set exactly at the end because the last loop step can
	/// stop short of TransitionTime, for example at 0.24 of 0.25.
	/// </summary>
	public IEnumerator SmoothShow(bool visible)
	{
		float	Start	= (visible ? 0 : 1);
		float	End	= (visible ? 1 : 0);
		Visible		= visible;

		CanvasGroup	Alpha	= gameObject.GetComponent<CanvasGroup>();

		float		Time	= 0;
		while(Time <= TransitionTime)
		{
			Alpha.alpha	= Mathf.SmoothStep(Start, End, Time / TransitionTime);
			Time		+= UnityEngine.Time.deltaTime;

			yield return null;
		}

		Alpha.alpha	= (visible ? 1 : 0);
	}

	public bool IsVisible
	{
		get {
			return Visible;
		}
	}
}
