/*
 * Pressing the tile, or calling the public UI hook directly, shows the support FAQ.
 */
using UnityEngine;

public class HelpShiftTile : BaseTile
{
    public void UI_HutchSupportFAQ()
    {
        HutchSingleton<HutchSupport>.Get.ShowFAQ();
    }

    protected override void ButtonAction()
    {
        UI_HutchSupportFAQ();
    }
}
