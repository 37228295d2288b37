using System;
using UnityEngine;
using UnityEngine.UI;

public class ObjectHighlight
{
	/// <summary>
	/// Settings for one highlight; when both are set, Target wins over Area for placing the box.
	/// </summary>
	public class Data
	{
		public GameObject Target;

		public RectTransform Area;

		public string Text;

		public object[] TextArgs;

		public string ExtraText;

		public Action OnClick;

		public MessageBoxType BoxType;

		public MessageBoxSide? Side;

		public Vector2 Offset;

		public float? ForceArrowPosition;

		public Data()
		{
		}

		public Data(GameObject target, string text = null)
		{
			Target = target;
			Text = text;
		}

		public Data(RectTransform area, string text = null)
		{
			Area = area;
			Text = text;
		}
	}

	private GameObject StandIn;

	private Transform Parent;

	private Vector2 RectTransformStoredSizeDelta;

	private Vector2 RectTransformStoredLocalPosition;

	private int SiblingIndex;

	public GameObject Target { get; private set; }

	public RectTransform Area { get; private set; }

	public MessageBox MessageBox { get; private set; }

	public Button Button { get; private set; }

	public ObjectHighlight(Data settings, Canvas canvas)
	{
		// SetTarget must run before MakeMessageBox, because the box attaches to Target when one is
		// set and falls back to Area.
		SetTarget(settings.Target, canvas);
		Area = settings.Area;
		// With no text no box is created, so OnClick has nothing to attach to and is ignored.
		if (!string.IsNullOrEmpty(settings.Text))
		{
			MessageBox = MakeMessageBox(settings, canvas);
			MessageBox.Offset(settings.Offset);
			MessageBox.ForceArrowPosition = settings.ForceArrowPosition;
		}
		if (settings.OnClick != null && MessageBox != null)
		{
			Button = MessageBox.MakeButton(settings.OnClick);
		}
		else if (StandIn != null)
		{
			Button = StandIn.GetComponentInChildren<Button>();
		}
		else if (Target != null)
		{
			Button = Target.GetComponentInChildren<Button>();
		}
		if (Button != null)
		{
			Testdroid.ClickWhenPossible(Button);
		}
	}

	private MessageBox MakeMessageBox(Data settings, Canvas canvas)
	{
		MessageBox messageBox = global::MessageBox.Create(settings.BoxType);
		messageBox.Text = settings.Text;
		messageBox.TextArgs = settings.TextArgs;
		messageBox.Footer = settings.ExtraText;
		if (settings.Side.HasValue)
		{
			messageBox.ArrowSide = settings.Side.Value;
		}
		if (Target == null)
		{
			messageBox.AttachToArea(Area, canvas);
		}
		else
		{
			messageBox.AttachToObject(Target, canvas);
		}
		return messageBox;
	}

	public void Destroy()
	{
		if (MessageBox != null)
		{
			UnityEngine.Object.Destroy(MessageBox.gameObject);
			MessageBox = null;
		}
		if (StandIn != null)
		{
			UnityEngine.Object.Destroy(StandIn);
		}
		if (Target != null)
		{
			// Restores the parent, sibling order and rect values saved by SetTarget; scale is
			// reset to one rather than to a saved value.
			Target.transform.SetParent(Parent, true);
			Target.transform.SetSiblingIndex(SiblingIndex);
			Target.transform.localScale = Vector3.one;
			RectTransform component = Target.GetComponent<RectTransform>();
			if (component != null)
			{
				component.sizeDelta = RectTransformStoredSizeDelta;
				component.localPosition = RectTransformStoredLocalPosition;
			}
			Target = null;
			Parent = null;
		}
	}

	private void SetTarget(GameObject target, Canvas canvas)
	{
		Target = target;
		if (!(Target == null))
		{
			Transform transform = Target.transform;
			Parent = transform.parent;
			SiblingIndex = transform.GetSiblingIndex();
			RectTransform component = Target.GetComponent<RectTransform>();
			if (component != null)
			{
				RectTransformStoredSizeDelta = component.sizeDelta;
				RectTransformStoredLocalPosition = component.localPosition;
			}
			if (Target.GetComponent<LayoutElement>() != null || Target.transform.parent.GetComponent<LayoutGroup>() != null)
			{
				StandIn = UnityEngine.Object.Instantiate(Target, transform.position, transform.rotation);
				StandIn.transform.SetParent(transform.parent, false);
				StandIn.transform.SetSiblingIndex(SiblingIndex);
				StandIn.transform.localScale = Vector3.one;
			}
			// worldPositionStays true keeps the target at the same place on screen after it moves
			// to the canvas.
			transform.SetParent(canvas.transform, true);
		}
	}
}
