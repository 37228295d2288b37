using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class RectTransformExtensions
{
	public const TextAnchor DefaultAlign = TextAnchor.MiddleLeft;

	public static readonly Color DefaultColour = Color.white;

	/// <summary>
	/// Black at half opacity.
	/// </summary>
	public static readonly Color DefaultShadowColour = new Color( 0, 0, 0, 0.5f );

	/// <summary>
	/// One unit right and one unit down.
	/// </summary>
	public static readonly Vector2 DefaultShadowOffset = new Vector2( 1, -1 );

	/// <summary>
	/// Create a child RectTransform attached to another. The child will fill its parent by default.
	/// </summary>
	/// <param name="rect">Parent rect.</param>
	/// <param name="name">Name of child rect.</param>
	public static RectTransform AddChild( this RectTransform rect, string name )
	{
		// AddUiChild stretches the child over the whole parent.
		return rect.transform.AddUiChild( name, Vector2.zero );
	}

	/// <summary>
	/// Create a child RectTransform attached to another. The child will fill its parent by default.
	/// </summary>
	/// <param name="rect">Parent rect.</param>
	/// <param name="name">Name of child rect.</param>
	/// <param name="offset">Offset to apply.</param>
	public static RectTransform AddChild( this RectTransform rect, string name, Vector2 offset )
	{
		// The offset is applied to both corners, so it shifts the child without resizing it.
		return rect.transform.AddUiChild( name, offset );
	}

	/// <summary>
	/// Create a child RectTransform attached to another. The child will fill its parent by default.
	/// </summary>
	/// <param name="rect">Parent rect.</param>
	/// <param name="name">Name of child rect.</param>
	/// <param name="size">Size of child rect (relative to parent).</param>
	/// <param name="position">Position of child rect (relative to parent).</param>
	public static RectTransform AddChild( this RectTransform rect, string name, Vector2 size, Vector2 position )
	{
		// Position pins the child to that relative point of the parent. See AddUiChild on
		// Transform.
		return rect.transform.AddUiChild( name, size, position, Vector2.zero );
	}

	/// <summary>
	/// Create a child RectTransform attached to another. The child will fill its parent by default.
	/// </summary>
	/// <param name="rect">Parent rect.</param>
	/// <param name="name">Name of child rect.</param>
	/// <param name="size">Size of child rect (relative to parent).</param>
	/// <param name="position">Position of child rect (relative to parent).</param>
	/// <param name="offset">Offset to apply.</param>
	public static RectTransform AddChild( this RectTransform rect, string name, Vector2 size, Vector2 position, Vector2 offset )
	{
		return rect.transform.AddUiChild( name, size, position, offset );
	}

	/// <summary>
	/// Add the a component.
	/// </summary>
	/// <param name="rect">Rect to add to.</param>
	/// <typeparam name="TComponent">Component type.</typeparam>
	public static TComponent AddComponent<TComponent>( this RectTransform rect ) where TComponent : Component
	{
		return rect.gameObject.AddComponent<TComponent>();
	}

	/// <summary>
	/// Add a ContentSizeFitter to a rect transform.
	/// </summary>
	/// <returns>ContentSizeFitter.</returns>
	/// <param name="rect">Rect to apply to.</param>
	public static ContentSizeFitter AddContentFitter( this RectTransform rect )
	{
		var component = rect.AddComponent<ContentSizeFitter>();
		// Both axes use the preferred size, so the rect resizes to its content in width and
		// height.
		component.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		component.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		return component;
	}

	/// <summary>
	/// Add a HorizontalGroup grouper to a rect transform.
	/// </summary>
	/// <returns>HorizontalLayoutGroup.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="pivot">Pivot point.</param>
	/// <param name="align">Align.</param>
	public static HorizontalLayoutGroup AddHorizontalGroup( this RectTransform rect, Vector2 pivot, TextAnchor align = TextAnchor.MiddleCenter )
	{
		return rect.AddGroup<HorizontalLayoutGroup>( pivot, align );
	}

	/// <summary>
	/// Add an Image to the rect transform.
	/// </summary>
	/// <returns>Image.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="colour">Colour.</param>
	public static Image AddImage( this RectTransform rect, Color colour )
	{
		var component = rect.AddComponent<Image>();
		component.color = colour;
		// With raycastTarget off, GraphicRaycaster ignores the image, so it does not block clicks
		// on graphics behind it.
		component.raycastTarget = false;
		return component;
	}

	/// <summary>
	/// Add a Canvas overlay to the rect transform.
	/// </summary>
	/// <returns>Canvas.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="scale">Screen Scale Factor.</param>
	/// <param name="addRaycaster">Set to true to give canvas a raycaster</param>
	public static Canvas AddOverlayCanvas( this RectTransform rect, float scale = 1, bool addRaycaster = false )
	{
		// add canvas for ui
		var gameObject = rect.gameObject;
		var canvas = gameObject.AddComponent<Canvas>();
		// An overlay canvas draws on top of the scene without needing a camera.
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		// and canvas scaler
		var canvasScaler = gameObject.AddComponent<CanvasScaler>();
		// UI units are pixels times scaleFactor, whatever the screen resolution.
		canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
		canvasScaler.scaleFactor = scale;
		// add raycaster
		if (addRaycaster)
		{
			// Without a GraphicRaycaster, UI on this canvas receives no pointer events.
			gameObject.AddComponent<GraphicRaycaster>();
		}
		return canvas;
	}

	/// <summary>
	/// Add a Canvas overlay to the rect transform.
	/// </summary>
	/// <returns>Canvas.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="scaledSize">Scaled size.</param>
	/// <param name="addRaycaster">Set to true to add raycaster</param>
	public static Canvas AddOverlayCanvas( this RectTransform rect, Vector2 scaledSize, bool addRaycaster = false )
	{
		// add canvas for ui
		var gameObject = rect.gameObject;
		var canvas = gameObject.AddComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		// and canvas scaler
		var canvasScaler = gameObject.AddComponent<CanvasScaler>();
		// A layout authored against scaledSize is scaled to fit the actual screen.
		canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
		canvasScaler.referenceResolution = scaledSize;
		// add raycaster
		if (addRaycaster)
		{
			gameObject.AddComponent<GraphicRaycaster>();
		}
		return canvas;
	}

	/// <summary>
	/// Add a shadow to a rect transform.
	/// </summary>
	/// <returns>Shadow.</returns>
	/// <param name="rect">Rect to apply to.</param>
	public static Shadow AddShadow( this RectTransform rect )
	{
		return rect.AddShadow( DefaultShadowColour, DefaultShadowOffset );
	}

	/// <summary>
	/// Add a shadow to a rect transform.
	/// </summary>
	/// <returns>Shadow.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="colour">Shadow colour.</param>
	public static Shadow AddShadow( this RectTransform rect, Color colour )
	{
		return rect.AddShadow( colour, DefaultShadowOffset );
	}

	/// <summary>
	/// Add a shadow to a rect transform.
	/// </summary>
	/// <returns>Shadow.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="offset">Shadow offset.</param>
	public static Shadow AddShadow( this RectTransform rect, Vector2 offset )
	{
		return rect.AddShadow( DefaultShadowColour, offset );
	}

	/// <summary>
	/// Add a shadow to a rect transform.
	/// </summary>
	/// <returns>Shadow.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="colour">Shadow colour.</param>
	/// <param name="offset">Shadow offset.</param>
	public static Shadow AddShadow( this RectTransform rect, Color colour, Vector2 offset )
	{
		// Shadow alters the mesh of a Graphic on the same object and draws nothing without one.
		// Each call adds another Shadow, so shadows stack.
		var component = rect.AddComponent<Shadow>();
		component.effectColor = colour;
		component.effectDistance = offset;
		return component;
	}

	/// <summary>
	/// Add an (empty) text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="align">Aligntment.</param>
	public static Text AddText( this RectTransform rect, TextAnchor align = DefaultAlign )
	{
		return rect.AddText( string.Empty, Fonts.Default, Fonts.DefaultSize, DefaultColour, align );
	}

	/// <summary>
	/// Add an (empty) text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="colour">Colour.</param>
	public static Text AddText( this RectTransform rect, Color colour )
	{
		return rect.AddText( string.Empty, Fonts.Default, Fonts.DefaultSize, colour, DefaultAlign );
	}

	/// <summary>
	/// Add an (empty) text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="colour">Colour.</param>
	/// <param name="align">Aligntment.</param>
	public static Text AddText( this RectTransform rect, Color colour, TextAnchor align = DefaultAlign )
	{
		return rect.AddText( string.Empty, Fonts.Default, Fonts.DefaultSize, colour, align );
	}

	/// <summary>
	/// Add an (empty) text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="fontSize">Font size.</param>
	/// <param name="align">Aligntment.</param>
	public static Text AddText( this RectTransform rect, int fontSize, TextAnchor align = DefaultAlign )
	{
		return rect.AddText( string.Empty, Fonts.Default, fontSize, DefaultColour, align );
	}

	/// <summary>
	/// Add an (empty) text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="fontSize">Font size.</param>
	/// <param name="colour">Colour.</param>
	/// <param name="align">Aligntment.</param>
	public static Text AddText( this RectTransform rect, int fontSize, Color colour, TextAnchor align = DefaultAlign )
	{
		return rect.AddText( string.Empty, Fonts.Default, fontSize, colour, align );
	}

	/// <summary>
	/// Add an (empty) text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="font">Font.</param>
	/// <param name="fontSize">Font size.</param>
	/// <param name="colour">Colour.</param>
	/// <param name="align">Aligntment.</param>
	public static Text AddText( this RectTransform rect, Font font, int fontSize, Color colour, TextAnchor align )
	{
		return rect.AddText( string.Empty, font, fontSize, colour, align );
	}

	/// <summary>
	/// Add a text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="text">Text.</param>
	/// <param name="align">Aligntment.</param>
	public static Text AddText( this RectTransform rect, string text, TextAnchor align = DefaultAlign )
	{
		return rect.AddText( text, Fonts.Default, Fonts.DefaultSize, DefaultColour, align );
	}

	/// <summary>
	/// Add a text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="text">Text.</param>
	/// <param name="colour">Colour.</param>
	public static Text AddText( this RectTransform rect, string text, Color colour )
	{
		return rect.AddText( text, Fonts.Default, Fonts.DefaultSize, colour, DefaultAlign );
	}

	/// <summary>
	/// Add a text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="text">Text.</param>
	/// <param name="colour">Colour.</param>
	/// <param name="align">Aligntment.</param>
	public static Text AddText( this RectTransform rect, string text, Color colour, TextAnchor align = DefaultAlign )
	{
		return rect.AddText( text, Fonts.Default, Fonts.DefaultSize, colour, align );
	}

	/// <summary>
	/// Add a text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="text">Text.</param>
	/// <param name="fontSize">Font size.</param>
	/// <param name="align">Aligntment.</param>
	public static Text AddText( this RectTransform rect, string text, int fontSize, TextAnchor align = DefaultAlign )
	{
		return rect.AddText( text, Fonts.Default, fontSize, DefaultColour, align );
	}

	/// <summary>
	/// Add a text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="text">Text.</param>
	/// <param name="fontSize">Font size.</param>
	/// <param name="colour">Colour.</param>
	/// <param name="align">Aligntment.</param>
	public static Text AddText( this RectTransform rect, string text, int fontSize, Color colour, TextAnchor align = DefaultAlign )
	{
		return rect.AddText( text, Fonts.Default, fontSize, colour, align );
	}

	/// <summary>
	/// Add an (empty) text component to a rect transform.
	/// </summary>
	/// <returns>Text.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="text">Text.</param>
	/// <param name="font">Font.</param>
	/// <param name="fontSize">Font size.</param>
	/// <param name="colour">Colour.</param>
	/// <param name="align">Aligntment.</param>
	public static Text AddText( this RectTransform rect, string text, Font font, int fontSize, Color colour, TextAnchor align )
	{
		var component = rect.AddComponent<Text>();
		component.text = text;
		component.font = font;
		component.fontSize = fontSize;
		component.alignment = align;
		component.color = colour;
		// Overflow on both axes means the text is never wrapped or clipped to the rect, and long
		// strings extend past its bounds.
		component.horizontalOverflow = HorizontalWrapMode.Overflow;
		component.verticalOverflow = VerticalWrapMode.Overflow;
		// Not a raycast target, so a label does not take clicks meant for the element under it.
		component.raycastTarget = false;
		return component;
	}

	/// <summary>
	/// Add child Shadow components to any child Text components of a RectTransform.
	/// </summary>
	/// <param name="rect">Rect.</param>
	public static void AddTextShadows( this RectTransform rect )
	{
		rect.AddTextShadows( DefaultShadowColour, DefaultShadowOffset );
	}

	/// <summary>
	/// Add child Shadow components to any child Text components of a RectTransform.
	/// </summary>
	/// <param name="rect">Rect.</param>
	/// <param name="colour">Colour.</param>
	public static void AddTextShadows( this RectTransform rect, Color colour )
	{
		rect.AddTextShadows( colour, DefaultShadowOffset );
	}

	/// <summary>
	/// Add child Shadow components to any child Text components of a RectTransform.
	/// </summary>
	/// <param name="rect">Rect.</param>
	/// <param name="offset">Offset.</param>
	public static void AddTextShadows( this RectTransform rect, Vector2 offset )
	{
		rect.AddTextShadows( DefaultShadowColour, offset );
	}

	/// <summary>
	/// Add child Shadow components to any child Text components of a RectTransform.
	/// </summary>
	/// <param name="rect">Rect.</param>
	/// <param name="colour">Colour.</param>
	/// <param name="offset">Offset.</param>
	public static void AddTextShadows( this RectTransform rect, Color colour, Vector2 offset )
	{
		// Walk yields rect itself first, so a Text on rect also gets a shadow. Calling this twice
		// adds a second shadow to each Text.
		foreach (var child in rect.Walk())
		{
			if (child.GetComponent<Text>() != null)
			{
				child.AddShadow( colour, offset );
			}
		}
	}

	/// <summary>
	/// Add a VerticalGroup grouper to a rect transform.
	/// </summary>
	/// <returns>VerticalLayoutGroup.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="align">Align.</param>
	public static VerticalLayoutGroup AddVerticalGroup( this RectTransform rect, TextAnchor align = TextAnchor.MiddleCenter )
	{
		// Centre pivot (0.5, 0.5).
		return rect.AddGroup<VerticalLayoutGroup>( Vector2.one / 2, align );
	}

	/// <summary>
	/// Add a VerticalGroup grouper to a rect transform.
	/// </summary>
	/// <returns>VerticalLayoutGroup.</returns>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="pivot">Pivot point - 0,0 is bottom far left, 1,1 is top far right.</param>
	/// <param name="align">Align.</param>
	public static VerticalLayoutGroup AddVerticalGroup( this RectTransform rect, Vector2 pivot, TextAnchor align = TextAnchor.MiddleCenter )
	{
		return rect.AddGroup<VerticalLayoutGroup>( pivot, align );
	}

	/// <summary>
	/// Copy from one rect to the other.
	/// </summary>
	/// <param name="src">Source.</param>
	/// <param name="dest">Destination.</param>
	public static void CopyTo( this RectTransform src, RectTransform dest )
	{
		// Offsets, sizeDelta and anchoredPosition all describe the same rect against the anchors
		// and pivot. Each assignment can change the earlier ones, so keep this order when editing.
		dest.anchoredPosition = src.anchoredPosition;
		dest.anchorMax = src.anchorMax;
		dest.anchorMin = src.anchorMin;
		dest.offsetMax = src.offsetMax;
		dest.offsetMin = src.offsetMin;
		dest.pivot = src.pivot;
		dest.sizeDelta = src.sizeDelta;
	}

	/// <summary>
	/// Gets the camera from canvas of transform.
	/// </summary>
	/// <returns>The camera.</returns>
	/// <param name="transform">Transform.</param>
	public static Camera GetCamera( this RectTransform transform )
	{
		// GetComponentInParent also checks this transform's own GameObject, so the nearest
		// enclosing canvas is used. Returns null when there is none.
		var canvas = transform.GetComponentInParent<Canvas>();
		if (canvas == null)
		{
			return null;
		}
		return canvas.worldCamera;
	}

	/// <summary>
	/// This buffer is shared so IsOnScreen does not allocate four corners per call. Every call
	/// overwrites it.
	/// </summary>
	private static Vector3[] TransformCorners = new Vector3[4];

	/// <summary>
	/// Determines whether this instance is on screen the specified camera.
	/// </summary>
	/// <returns><c>true</c> if this instance is on screen the specified camera; otherwise, <c>false</c>.</returns>
	/// <param name="rect">Rect.</param>
	/// <param name="camera">Camera.</param>
	public static bool IsOnScreen( this RectTransform rect, Camera camera )
	{
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so entries 0 and 2
		// are opposite corners.
		rect.GetWorldCorners( TransformCorners );
		var minScreen = camera.WorldToScreenPoint( TransformCorners[0] );
		var maxScreen = camera.WorldToScreenPoint( TransformCorners[2] );

		// The rect is off screen only when both corners lie past the same edge. A rect that is
		// partly visible counts as on screen.
		if (minScreen.x < 0 && maxScreen.x < 0)
		{
			return false;
		}
		if (minScreen.x >= camera.pixelWidth && maxScreen.x >= camera.pixelWidth)
		{
			return false;
		}
		if (minScreen.y < 0 && maxScreen.y < 0)
		{
			return false;
		}
		if (minScreen.y >= camera.pixelHeight && maxScreen.y >= camera.pixelHeight)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Determines whether this instance is same as the specified dest.
	/// </summary>
	/// <returns><c>true</c> if this instance is same as the specified dest; otherwise, <c>false</c>.</returns>
	/// <param name="src">Source.</param>
	/// <param name="dest">Dest.</param>
	public static bool SameAs( this RectTransform src, RectTransform dest )
	{
		// Two nulls count as the same, but a null dest with a live src does not. Unity's null
		// check also treats destroyed objects as null.
		if (dest == null)
		{
			return src == null;
		}
		// Unity's Vector2 == compares approximately, so tiny float differences still count as
		// equal.
		return dest.anchoredPosition == src.anchoredPosition &&
		dest.anchorMax == src.anchorMax &&
		dest.anchorMin == src.anchorMin &&
		dest.offsetMax == src.offsetMax &&
		dest.offsetMin == src.offsetMin &&
		dest.pivot == src.pivot &&
		dest.sizeDelta == src.sizeDelta;
	}

	/// <summary>
	/// Walk the specified hierarchy.
	/// </summary>
	/// <param name="rect">Rect.</param>
	public static IEnumerable<RectTransform> Walk( this RectTransform rect )
	{
		// Depth-first, pre-order, starting with rect. Inserting children at i++ keeps them in
		// sibling order ahead of pending entries. E.g. A with children B (holding C) and D yields
		// A, B, C, D.
		var paths = new List<RectTransform> { rect };
		while (paths.Count > 0)
		{
			var parent = paths.TakeFirst();
			yield return parent;
			// A null entry is still yielded but not expanded.
			if (parent == null)
			{
				continue;
			}
			var i = 0;
			foreach (RectTransform child in parent)
			{
				paths.Insert( i++, child );
			}
		}
	}

	/// <summary>
	/// Copy position, rotation and scale from one RectTransform to another.
	/// </summary>
	/// <param name="rect">Rect to apply to.</param>
	/// <param name="rhs">Rect to copy from.</param>
	public static void CopyPositionFrom( this RectTransform rect, RectTransform rhs )
	{
		rect.anchorMin = rhs.anchorMin;
		rect.anchorMax = rhs.anchorMax;
		rect.position = rhs.position;
		rect.pivot = rhs.pivot;
		rect.anchoredPosition = rhs.anchoredPosition;
		rect.sizeDelta = rhs.sizeDelta;
		// This is the world rotation, so the copy faces the same way even under a differently
		// rotated parent.
		rect.eulerAngles = rhs.eulerAngles;
	}

	/// <summary>
	/// Equivalent to RectTransform.position, useful when anchored stretch is used.
	/// </summary>
	/// <returns>The pivot.</returns>
	/// <param name="transform">Transform.</param>
	public static Vector3 WorldPivot( this RectTransform transform )
	{
		// A RectTransform's position is its pivot in world space, whatever the anchors.
		return transform.position;
	}
}
