/*
 * Stacks UI controls downward from the top of this object's RectTransform, leaving a 30-unit gap
 * between them. It refuses any control that no longer fits, and Clear moves all of them to another
 * parent.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlContainer : MonoBehaviour
{
    private const float Gap = 30.0f;

    private List<UiControl> Controls = new List<UiControl>();
    private float UsedHeight;

    public bool AddControl(UiControl control)
    {
        var availableHeight = (transform as RectTransform).rect.height;

        var rt = control.rectTransform;
        var controlHeight = rt.rect.height;

        // The fit test ignores the trailing gap. In a 200-high container, two 80-high controls
        // fit, with UsedHeight going 0 then 110. A third fails because 80 > 200 - 220.
        if (controlHeight > availableHeight - UsedHeight)
        {
            return false;
        }

        rt.SetParent(transform, false);
        rt.anchorMin = new Vector2(0.0f, 1.0f);
        rt.anchorMax = new Vector2(1.0f, 1.0f);
        rt.offsetMin = new Vector2(0.0f, -(UsedHeight + controlHeight));
        rt.offsetMax = new Vector2(0.0f, -(UsedHeight));

        Controls.Add(control);
        UsedHeight += controlHeight + Gap;

        return true;
    }

    public void Clear(RectTransform newParent)
    {
        foreach(UiControl control in Controls)
        {
            control.transform.SetParent(newParent, false);
        }

        Controls.Clear();
        UsedHeight = 0.0f;
    }
}
