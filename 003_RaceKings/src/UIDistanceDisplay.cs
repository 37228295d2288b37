/*
 * Shows the gap to another car as a positive number with a metres suffix, plus an arrow for which
 * side it is on. Start must run first, because it fetches the TextFloat that both methods use.
 */
using GameSparks.RT;
using UnityEngine;
using UnityEngine.UI;

public class UIDistanceDisplay : MonoBehaviour
{
    [SerializeField]
    private GameObject AheadArrow = null;
    [SerializeField]
    private GameObject BehindArrow = null;

    TextFloat TextObject;

    void Start()
    {
        TextObject = GetComponent<TextFloat>();
        TextObject.SuffixText = Language.Get("TEXT_METRES_SUFFIX");
    }

    public void SetDistance(float distance)
    {   
        TextObject.SetValue(Mathf.Abs(distance));
        // A negative distance shows the ahead arrow, and zero or positive shows the behind arrow;
        // e.g. -12.5 shows 12.5 with the ahead arrow.
        AheadArrow.SetActive(distance < 0);
        BehindArrow.SetActive(distance >= 0);
    }

    public float GetXMax()
    {
        RectTransform textRectTransform = (RectTransform)TextObject.transform;
        RectTransform ArrowRectTransform = (RectTransform)AheadArrow.transform;

        Vector2 textObjectOffsetFromHalfScreen = textRectTransform.anchoredPosition;
        Vector2 ArrowObjectOffsetFromHalfScreen = ArrowRectTransform.anchoredPosition;

        // Adds the anchored x offsets and right-hand rect edges of the text and the ahead arrow,
        // giving the widget's right extent relative to its anchor.
        float totalWidthFromHalfScreen = textObjectOffsetFromHalfScreen.x + textRectTransform.rect.xMax + ArrowObjectOffsetFromHalfScreen.x +  ArrowRectTransform.rect.xMax;

        return totalWidthFromHalfScreen;    
    }
}
