/*
 * Sets a target LayoutElement's preferred width and/or height from a source's preferred size, plus
 * an offset and an optional cap. The source is a LayoutElement, a layout group, a grid or a Text.
 * Awake copies once. After that, Update copies every frame if AlwaysCopyAtRuntime is set, and
 * otherwise only when the Text source's string changes. ExecuteInEditMode makes this also run in
 * the editor.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CopyPreferredWidthOrHeight : MonoBehaviour 
{

    [SerializeField] private LayoutElement ElementToCopyTo;

    [SerializeField] private LayoutElement ElementToCopyFrom;
    [SerializeField] private HorizontalOrVerticalLayoutGroup LayoutGroupToCopyFrom;
    [SerializeField] private GridLayoutGroup GridLayoutToCopyFrom;
    [SerializeField] private Text TextToCopyFrom;

    [SerializeField] private bool CopyWidth;
    [SerializeField] [InspectorVisibleOn("CopyWidth")] private float WidthOffset;

    [SerializeField] private bool CopyHeight;
    [SerializeField] [InspectorVisibleOn("CopyHeight")] private float HeightOffset;

    [SerializeField] private bool LimitWidth;
    [InspectorVisibleOn("LimitWidth")] [SerializeField] private float MaxWidth;

    [SerializeField] private bool LimitHeight;
    [SerializeField] [InspectorVisibleOn("LimitHeight")] private float MaxHeight;

    [SerializeField] private bool AlwaysCopyAtRuntime;

    /// <summary>
    /// Text seen at the last change-driven copy. It starts null, so the first Update with a Text
    /// source copies.
    /// </summary>
    private string LastText;

    void Awake()
    {
        Copy();
    }

    void Update()
    {
        if (AlwaysCopyAtRuntime)
            Copy();
        else
        {
            // The text check runs even when another source is set, so a text change can trigger a
            // copy taken from that other source.
            if (TextToCopyFrom != null)
            {
                if (TextToCopyFrom.text != LastText)
                {
                    Copy();
                    LastText = TextToCopyFrom.text;
                }
            }
        }
    }

    void Copy()
    {
        if (ElementToCopyTo == null)
            return;

        // Sources are tried in a fixed order and only the first non-null one is used. Others set
        // alongside it are ignored.
        if (ElementToCopyFrom != null)
        {
            if (CopyWidth)
                SetWidth(ElementToCopyFrom.preferredWidth + WidthOffset);

            if (CopyHeight)
                SetHeight(ElementToCopyFrom.preferredHeight + HeightOffset);
        }
        else if (LayoutGroupToCopyFrom != null)
        {
            if (CopyWidth)
                SetWidth(LayoutGroupToCopyFrom.preferredWidth + WidthOffset);

            if (CopyHeight)
                SetHeight(LayoutGroupToCopyFrom.preferredHeight + HeightOffset);
        }
        else if (GridLayoutToCopyFrom != null)
        {
            if (CopyWidth)
                SetWidth(GridLayoutToCopyFrom.preferredWidth + WidthOffset);

            if (CopyHeight)
                SetHeight(GridLayoutToCopyFrom.preferredHeight + HeightOffset);
        }
        else if (TextToCopyFrom != null)
        {
            if (CopyWidth)
                SetWidth(TextToCopyFrom.preferredWidth + WidthOffset);

            if (CopyHeight)
                SetHeight(TextToCopyFrom.preferredHeight + HeightOffset);
        }
    }

    void SetWidth(float width)
    {
        // Clamps to 0..MaxWidth, e.g. 250 with MaxWidth 200 becomes 200, and a negative offset
        // result becomes 0.
        if (LimitWidth)
            width = Mathf.Clamp(width, 0, MaxWidth);

        // Writes only when the value differs, so repeated copies of the same size leave the
        // element untouched.
        if (width != ElementToCopyTo.preferredWidth)
            ElementToCopyTo.preferredWidth = width;
    }

    void SetHeight(float height)
    {
        if (LimitHeight)
            height = Mathf.Clamp(height, 0, MaxHeight);

        if (height != ElementToCopyTo.preferredHeight)
            ElementToCopyTo.preferredHeight = height;
    }
}
