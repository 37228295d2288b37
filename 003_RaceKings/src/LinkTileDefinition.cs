/*
 * Asset holding the text, graphic, border colour, link target, banner flag and pivot that LinkTile
 * applies.
 */
using UnityEngine;

public class LinkTileDefinition : ScriptableObject
{
    public string TileName;
    public string TileDescription;
    public Sprite TileGraphic;
    public Color BorderColour;
    public string LinkTarget;
    public bool HasBanner;
    public Vector2 GraphicPivot = new Vector2(1f, 0.5f);
}
