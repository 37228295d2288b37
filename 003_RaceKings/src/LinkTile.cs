/*
 * Configures a tile from a LinkTileDefinition asset and opens its target when pressed. Initialise
 * localises the title and description keys, applies the border colour, graphic, pivot and banner,
 * and stores the target. ButtonAction opens that target only if it parses as an absolute http or
 * https URI, and otherwise logs an error.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LinkTile : BaseTile
{
    [SerializeField]
    private Text TileTitle;
    [SerializeField]
    private Text TileDescription;
    [SerializeField]
    private Image Border;
    [SerializeField]
    private AspectRatioFitter ImageFitter;
    [SerializeField]
    private GameObject Banner;

    private string LinkTarget;

    public void Initialise(LinkTileDefinition definition)
    {
        string title = definition.TileName;
        string description = definition.TileDescription;

        // Only strings that start with "TEXT_" are treated as localisation keys, and anything else
        // is shown as written.
        if (title.StartsWith("TEXT_"))
        {
            title = Language.Get(definition.TileName);
        }

        if (description.StartsWith("TEXT_"))
        {
            description = Language.Get(definition.TileDescription);
        }

        TileTitle.text = title;
        TileDescription.text = description;
        Border.color = definition.BorderColour;
        // Renames the GameObject so the hierarchy and the error in ButtonAction show which
        // definition the tile came from.
        name = string.Format("LinkTile: {0}", definition.TileName);

        if (definition.TileGraphic == null)
        {
            Debug.LogError("ARG; a sprite hasn't been assigned to the {0} LinkTileDefinition!", definition.TileName.Quote());
            TileImage.color = Color.grey;
        }
        else
        {
            SetSprite(definition.TileGraphic);
            TileImage.GetComponent<RectTransform>().pivot = definition.GraphicPivot;
            // Keeps the graphic's own proportions; e.g. a 400x200 sprite rect gives an aspect
            // ratio of 2.
            ImageFitter.aspectRatio = definition.TileGraphic.rect.width / definition.TileGraphic.rect.height;
        }

        LinkTarget = definition.LinkTarget;
        Banner.SetActive(definition.HasBanner);
    }

    protected override void ButtonAction()
    {
        Uri uri;
        // Relative paths, other schemes and a null target all fail this test, so nothing is opened
        // for them.
        bool isWebLink = Uri.TryCreate(LinkTarget, UriKind.Absolute, out uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        if (isWebLink)
        {
            Application.OpenURL(LinkTarget);
        }
        else
        {
            Debug.LogError("The LinkTarget ({0}) of \"{1}\" wasn't a valid URL and didn't match any screen types!", LinkTarget, name);
        }
    }
}
