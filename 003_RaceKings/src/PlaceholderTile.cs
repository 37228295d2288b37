/*
 * A tile whose button action does nothing, so pressing it has no effect.
 */
using UnityEngine;

public class PlaceholderTile : BaseTile
{
    protected override void ButtonAction()
    {
    }
}
