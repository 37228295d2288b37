/*
 * Places a speech-bubble message panel beside a target UI area, with an arrow on the side facing
 * that area. Create loads the prefab for a box type from Resources once and instantiates it, and
 * AttachToArea reparents the box under a canvas and positions it. Each Update repositions the box
 * only when the screen size changes. It then shows the one arrow for the chosen side, shifts the
 * background so the arrow lines up, and shows the left or right image. Awake gives each instance
 * its own material copy, shared with the arrows, and UpdatePosition writes the box position into
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class MessageBox : MonoBehaviour
{
	public Image Background;

	[SerializeField]
	private bool AutoSide = true;

	[SerializeField]
	private Slider TopArrow;

	[SerializeField]
	private Slider BottomArrow;

	[SerializeField]
	private GameObject LeftArrow;

	[SerializeField]
	private GameObject RightArrow;

	[SerializeField]
	private TextLocalised TextLocalised;

	[SerializeField]
	private TextLocalised FooterText;

	[SerializeField]
	private GameObject RightImage;

	[SerializeField]
	private GameObject LeftImage;

	[SerializeField]
	private Fader Fader;

	[SerializeField]
	private float TopSize;

	[SerializeField]
	private float BottomSize;

	[SerializeField]
	private float CentreWidth;

	public Vector4 GradientMaterialOffset;

	[SerializeField]
	private MessageBoxSide ChosenSide;

	/// <summary>
	/// Prefabs loaded so far, keyed by prefab name and shared by all instances, so each prefab is
	/// read from Resources once.
	/// </summary>
	private static Dictionary<string, GameObject> MessageBoxPrefabs = new Dictionary<string, GameObject>();

	private RectTransform TargetArea;

	private Vector2 LastScreenSize;

	private RectOffset OriginalPadding;

	private LayoutGroup Layout;

	private RectTransform CanvasTransform;

	private Button Button;

	public Color Color
	{
		get
		{
			// With no background, reads return white and writes are ignored.
			return (!(Background != null)) ? Color.white : Background.color;
		}
		set
		{
			if (Background != null)
			{
				Background.color = value;
			}
		}
	}

	public string Text
	{
		get
		{
			return (!(TextLocalised != null)) ? string.Empty : TextLocalised.text;
		}
		set
		{
			if (TextLocalised != null)
			{
				TextLocalised.text = value;
			}
		}
	}

	public object[] TextArgs
	{
		get
		{
			return (!(TextLocalised != null)) ? null : TextLocalised.Parameters;
		}
		set
		{
			if (TextLocalised != null)
			{
				TextLocalised.Parameters = value;
			}
		}
	}

	public string Footer
	{
		get
		{
			// Reads empty while the footer object is hidden; setting null or empty hides it
			// instead of storing the text.
			return (!(FooterText != null) || !FooterText.gameObject.activeSelf) ? string.Empty : FooterText.text;
		}
		set
		{
			if (!(FooterText != null))
			{
				return;
			}
			if (string.IsNullOrEmpty(value))
			{
				FooterText.gameObject.SetActive(false);
				return;
			}
			FooterText.text = value;
			FooterText.gameObject.SetActive(true);
		}
	}

	public MessageBoxSide ArrowSide
	{
		get
		{
			return ChosenSide;
		}
		set
		{
			// Choosing a side by hand turns off automatic side selection.
			ChosenSide = value;
			AutoSide = false;
		}
	}

	/// <summary>
	/// When set, fixes the arrow's place along the top or bottom edge instead of deriving it from
	/// screen position; see UpdateBox.
	/// </summary>
	public float? ForceArrowPosition { get; set; }

	public static MessageBox Create(MessageBoxType type)
	{
		string key = type.PrefabName();
		GameObject value = null;
		if (!MessageBoxPrefabs.TryGetValue(key, out value))
		{
			value = Resources.Load<GameObject>("Screens/Widgets/" + key);
			MessageBoxPrefabs[key] = value;
		}
		return Instantiate(value).GetComponent<MessageBox>();
	}

	public Material Material
	{
		get
		{
			return (!(Background != null)) ? null : Background.material;
		}
	}

	public void Awake()
	{
		if (Application.isPlaying && !(Background == null))
		{
			// The copy keeps per-box shader values such as _ObjectRoot from affecting other boxes
			// that use the same material asset; the four arrows share this copy.
			Material material = (Background.material = new Material(Background.material));
			TopArrow.handleRect.GetComponent<Image>().material = material;
			BottomArrow.handleRect.GetComponent<Image>().material = material;
			LeftArrow.GetComponent<Image>().material = material;
			RightArrow.GetComponent<Image>().material = material;
		}
	}

	public void OnEnable()
	{
		// The text's parent must carry a LayoutGroup; its padding is saved so UpdateImage can
		// rebuild it from the original values each frame.
		Layout = TextLocalised.transform.parent.gameObject.GetComponent<LayoutGroup>();
		OriginalPadding = Layout.padding;
		if (Fader != null)
		{
			Fader.SetAlpha(0f);
		}
		// The appear sound plays only when the loaded level is GarageScene.
		if (ApplicationExtension.loadedLevelName == "GarageScene")
		{
			AudioManager.PlaySfx(SFX.UI.MessageAppear);
		}
	}

	public void Offset(Vector2 offset)
	{
		RectTransform rectTransform = (RectTransform)base.transform;
		rectTransform.anchoredPosition += offset;
	}

	public void AttachToObject(GameObject target, Canvas canvas = null)
	{
		AttachToArea(target.GetComponent<RectTransform>(), canvas);
	}

	public void AttachToArea(RectTransform area, Canvas canvas = null)
	{
		if (canvas == null)
		{
			canvas = area.GetParentmostComponent<Canvas>();
		}
		// With worldPositionStays false the box keeps its local values, and UpdatePosition then
		// moves it to the real spot.
		base.transform.SetParent(canvas.transform, false);
		TargetArea = area;
		// UpdatePosition runs first because it may choose the side that UpdateBox uses to pick the
		// visible arrow.
		UpdatePosition();
		UpdateBox();
	}

	public Button MakeButton(Action onClick)
	{
		// The button is added to the background, so clicks anywhere on the box run the action;
		// Escape in Update invokes it too.
		Button = Background.gameObject.AddComponent<Button>();
		Button.onClick.AddListener(delegate
		{
			onClick();
		});
		return Button;
	}

	private void Update()
	{
		// Starts the Fader once the alpha set to zero in OnEnable is still zero and no fade is
		// running.
		if (Fader != null && Fader.GetAlpha() == 0f && !Fader.Fading)
		{
			Fader.StartFade(1f, 0f);
		}
		UpdatePosition();
		// UpdateBox returns false when the arrow sits past the middle of the top or bottom edge,
		// or the side is Right; the left image then shows, otherwise the right image does.
		bool isLeft = UpdateBox();
		UpdateImage(LeftImage, !isLeft, false);
		UpdateImage(RightImage, isLeft, true);
		if (Input.GetKeyDown(KeyCode.Escape) && Button != null)
		{
			Button.onClick.Invoke();
		}
	}

	private void UpdatePosition()
	{
		Vector2 vector = new Vector2(Screen.width, Screen.height);
		// Runs on the first call after a target is set, because LastScreenSize starts at zero, and
		// afterwards only when the screen size changes.
		if (!(TargetArea == null) && !(vector == LastScreenSize))
		{
			Vector3[] array = new Vector3[4];
			TargetArea.GetWorldCorners(array);
			// The target's corners are converted into the box parent's local space, then bounded
			// and averaged to find the target's centre.
			Vector3[] array2 = array.Select((Vector3 x) => base.transform.parent.InverseTransformPoint(x)).ToArray();
			Bounds result = new Bounds(array2.First(), Vector3.zero);
			foreach (Vector3 item in array2.Skip(1))
			{
				result.Encapsulate(item);
			}
			Vector3 pos = array2.Aggregate((Vector3 a, Vector3 b) => a + b) / 4f;
			// The side is picked automatically at most once, because AutoSide is cleared below;
			// later screen-size changes keep that side.
			if (AutoSide)
			{
				ChosenSide = DetermineSide(pos);
			}
			// The side names where the arrow sits on the box, so the box goes to the opposite edge
			// of the target. For example, Top puts the box on the target's bottom edge, and Left
			// puts it on the target's right edge.
			switch (ChosenSide)
			{
			case MessageBoxSide.Top:
				pos.y = result.min.y;
				break;
			case MessageBoxSide.Bottom:
				pos.y = result.max.y;
				break;
			case MessageBoxSide.Left:
				pos.x = result.max.x;
				break;
			case MessageBoxSide.Right:
				pos.x = result.min.x;
				break;
			}
			AutoSide = false;
			pos.z = 0f;
			base.transform.localPosition = pos;
			LastScreenSize = vector;
			Material material = Material;
			if (material != null)
			{
				// _ObjectRoot gives the shared material the background's position in the parent's
				// local space.
				material.SetVector("_ObjectRoot", base.transform.localPosition + Background.transform.localPosition);
			}
		}
	}

	/// <summary>
	/// Treats the parent space as 640 units tall and centred on zero. For example, with TopSize 100
	/// a target at y 250 is above 220, so the side is Top. Targets inside the central strip of
	/// width CentreWidth get Top or Bottom by vertical half; all others get Left or Right by
	/// horizontal half.
	/// </summary>
	private MessageBoxSide DetermineSide(Vector3 pos)
	{
		if (pos.y > 320f - TopSize)
		{
			return MessageBoxSide.Top;
		}
		if (pos.y < -320f + BottomSize)
		{
			return MessageBoxSide.Bottom;
		}
		if (Mathf.Abs(pos.x) < CentreWidth / 2f)
		{
			if (pos.y < 0f)
			{
				return MessageBoxSide.Bottom;
			}
			return MessageBoxSide.Top;
		}
		if (pos.x < 0f)
		{
			return MessageBoxSide.Left;
		}
		return MessageBoxSide.Right;
	}

	private bool UpdateBox()
	{
		TopArrow.gameObject.SetActive(ChosenSide == MessageBoxSide.Top);
		BottomArrow.gameObject.SetActive(ChosenSide == MessageBoxSide.Bottom);
		LeftArrow.gameObject.SetActive(ChosenSide == MessageBoxSide.Left);
		RightArrow.gameObject.SetActive(ChosenSide == MessageBoxSide.Right);
		bool result = true;
		Vector3 localPosition = base.transform.localPosition;
		// True when the box is outside the central strip, so the arrow is pushed to one end of the
		// edge.
		bool flag = Mathf.Abs(localPosition.x) >= CentreWidth / 2f;
		RectTransform rectTransform = (RectTransform)Background.transform;
		// num is the arrow's travel along the top or bottom edge: the width less 32 units at each
		// end, matching the -32 offset below.
		float num = rectTransform.sizeDelta.x - 64f;
		float? forceArrowPosition = ForceArrowPosition;
		if (forceArrowPosition.HasValue)
		{
			float value = ForceArrowPosition.Value;
			// Maps ForceArrowPosition from -1..1 to a slider value of 0..2 and a fraction of the
			// travel. Example with a 264-wide background: the travel is 200, and 0.5 maps to 1.5,
			// so the arrow sits 150 along. Because that is past the middle, the result is false.
			float num2 = Mathf.Clamp(value, -1f, 1f) + 1f;
			num *= num2 / 2f;
			TopArrow.value = num2;
			BottomArrow.value = num2;
			if (num2 > 1f)
			{
				result = false;
			}
		}
		else if (flag)
		{
			// Left of centre puts the arrow at the start of the edge; right of centre keeps the
			// full travel and puts the arrow at the far end.
			if (localPosition.x < 0f)
			{
				num = 0f;
				TopArrow.value = 0f;
				BottomArrow.value = 0f;
			}
			else
			{
				TopArrow.value = 2f;
				BottomArrow.value = 2f;
				if (ChosenSide == MessageBoxSide.Top || ChosenSide == MessageBoxSide.Bottom)
				{
					result = false;
				}
			}
		}
		else
		{
			// Inside the central strip the arrow sits halfway along.
			num *= 0.5f;
			TopArrow.value = 1f;
			BottomArrow.value = 1f;
		}
		// For Top and Bottom the background moves left by the arrow's travel, so a larger num puts
		// more of the box left of its origin.
		switch (ChosenSide)
		{
		case MessageBoxSide.Top:
			rectTransform.anchoredPosition = new Vector2(-32f - num, -16f);
			break;
		case MessageBoxSide.Bottom:
			rectTransform.anchoredPosition = new Vector2(-32f - num, rectTransform.sizeDelta.y + 16f);
			break;
		case MessageBoxSide.Left:
			rectTransform.anchoredPosition = new Vector2(16f, 32f);
			break;
		case MessageBoxSide.Right:
			// The Right side places the whole background left of the origin, so the result is
			// false.
			rectTransform.anchoredPosition = new Vector2(-16f - rectTransform.sizeDelta.x, 32f);
			result = false;
			break;
		}
		return result;
	}

	private void UpdateImage(GameObject image, bool active, bool isRight)
	{
		if (!(image == null))
		{
			image.SetActive(active);
			if (active)
			{
				RectTransform rectTransform = (RectTransform)image.transform;
				// Padding on the text's side nearest the image comes from the image's rect offsets
				// so the text clears it; the other three sides keep their original values.
				int left = ((!isRight) ? ((int)rectTransform.offsetMax.x) : OriginalPadding.left);
				int right = ((!isRight) ? OriginalPadding.right : (-(int)rectTransform.offsetMin.x));
				Layout.padding = new RectOffset(left, right, OriginalPadding.top, OriginalPadding.bottom);
				Vector3[] array = new Vector3[4];
				rectTransform.GetWorldCorners(array);
				float y = array[1].y;
				if (CanvasTransform == null)
				{
					CanvasTransform = GetComponentInParent<Canvas>().transform as RectTransform;
				}
				CanvasTransform.GetWorldCorners(array);
				float y2 = array[1].y;
				// The distance the image's top rises above the canvas top, converted to the
				// image's local units.
				float num = (y - y2) / rectTransform.lossyScale.y;
				// If the image pokes above the canvas, the text's minimum height becomes its
				// current height plus that overshoot.
				if (!(num <= 0f))
				{
					((RectTransform)TextLocalised.transform).GetLocalCorners(array);
					float y3 = array[1].y - array[0].y;
					float num2 = y3 + num;
					LayoutElement component = TextLocalised.GetComponent<LayoutElement>();
					component.minHeight = num2;
				}
			}
		}
	}
}
