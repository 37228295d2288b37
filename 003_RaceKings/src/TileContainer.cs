/*
 * Lays tiles out left to right in fixed-height rows inside this RectTransform, and wraps to a new
 * row when the next tile would overflow the width. Each Add parents and positions one tile. When a
 * row closes, its tiles are spread out to fill the width and the container's bottom edge moves
 * down to the accumulated height. The tracker marks the container height and the tile positions as
 * driven by this component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TileContainer : UiBehaviour
{
    [SerializeField]
    int VerticalGap;
    [SerializeField]
    int MinHorizontalGap;

    DrivenRectTransformTracker TileTracker;

    float MyWidth;
    float RowHeight;
    float TotalHeight;
    float CurrentX;
    float CurrentY;
    List<BaseTile> CurrentRow = new List<BaseTile>();


    protected override void Start()
    {
        TileTracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaY);
    }

    public void Add(BaseTile tile)
    {
        // Width and row height are captured on the first Add only, so the first tile's height sets
        // the height of every row.
        if (MyWidth == 0f)
        {
            MyWidth = rectTransform.rect.width;
        }

        if (RowHeight == 0f)
        {
            RowHeight = tile.height;
            CurrentY = -VerticalGap;
            TotalHeight = RowHeight + (VerticalGap * 2);
        }

        float tileWidth = tile.width;
        // A tile wider than the whole row still goes on an empty row, because CurrentX is 0 there.
        if (CurrentX > 0f && (CurrentX + tileWidth) > MyWidth)
        {
            // Stretch row across width
            float rowWidth = 0;
            foreach (var item in CurrentRow)
            {
                rowWidth += item.width;
            }

            int itemCount = CurrentRow.Count;
            if (itemCount > 1)
            {
                // Spreads the leftover width evenly; e.g. a width of 900 with three 280-wide tiles
                // leaves 60, which gives a gap of 30 and x positions 0, 310 and 620.
                float gap = (MyWidth - rowWidth) / (itemCount - 1);
                if (gap != MinHorizontalGap)
                {
                    float itemX = 0f;
                    foreach (var item in CurrentRow)
                    {
                        SetPosition(item, itemX, CurrentY);
                        itemX += item.width + gap;
                    }
                }
            }
            else
            {
                if (rowWidth != MyWidth)
                {
                    Debug.LogWarning(Topic.UI, tile, "Single tile on row is wrong width: {0} != {1}", rowWidth, MyWidth);
                }
            }

            CurrentY -= (RowHeight + VerticalGap);
            TotalHeight += RowHeight + VerticalGap;
            CurrentX = 0f;
            CurrentRow.Clear();

            // Moves the bottom edge to -TotalHeight, so the height covers every row, including the
            // one now starting.
            Vector2 offset = rectTransform.offsetMin;
            offset.y = -TotalHeight;
            rectTransform.offsetMin = offset;
        }

        tile.transform.SetParent(transform, false);

        SetPosition(tile, CurrentX, CurrentY);

        CurrentX += tileWidth + MinHorizontalGap;
        CurrentRow.Add(tile);

        TileTracker.Add(this, tile.rectTransform, DrivenTransformProperties.AnchoredPosition3D);
    }

    private void SetPosition(BaseTile tile, float x, float y)
    {
        float width = tile.width;
        RectTransform rect = tile.rectTransform;
        rect.anchorMin = Vector2.up;
        rect.anchorMax = Vector2.up;
        // Anchors to the top-left corner, so y is a negative distance down from the container top
        // and the tile spans RowHeight below it.
        rect.offsetMin = new Vector2(x, y - RowHeight);
        rect.offsetMax = new Vector2(x + width, y);
    }
}
