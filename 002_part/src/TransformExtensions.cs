using System.Collections.Generic;
using UnityEngine;

public static class TransformExtensions
{
	/// <summary>
	/// Create a child Transform.
	/// </summary>
	/// <param name="transform">Parent transform.</param>
	/// <param name="name">Name of child.</param>
	public static Transform AddChild( this Transform transform, string name, bool worldPositionStays = false )
	{
		// A new GameObject starts at the world origin. With worldPositionStays false it instead
		// takes identity local position, rotation and scale under the parent.
		Transform child = new GameObject( name ).transform;
		child.SetParent( transform, worldPositionStays );
		return child;
	}

	/// <summary>
	/// Create a child RectTransform attached to another. The child will fill its parent by default.
	/// </summary>
	/// <param name="transform">Parent transform.</param>
	/// <param name="name">Name of child rect.</param>
	public static RectTransform AddUiChild( this Transform transform, string name )
	{
		return transform.AddUiChild( name, Vector2.zero );
	}

	/// <summary>
	/// Create a child RectTransform attached to another. The child will fill its parent by default.
	/// </summary>
	/// <param name="transform">Parent transform.</param>
	/// <param name="name">Name of child rect.</param>
	/// <param name="offset">Offset to apply.</param>
	public static RectTransform AddUiChild( this Transform transform, string name, Vector2 offset )
	{
		var obj = new GameObject( name );
		obj.layer = LayerMask.NameToLayer( "UI" );
		// Adding a RectTransform replaces the object's plain Transform.
		var rect = obj.AddComponent<RectTransform>();
		// Passing false keeps local values, so the layout is relative to the parent instead of
		// preserving a world position.
		rect.SetParent( transform, false );
		rect.anchorMin = Vector2.zero;
		// The anchors span the whole parent. Equal offsetMin and offsetMax move the child without
		// resizing it, e.g. (10, 0) shifts it 10 right.
		rect.anchorMax = Vector2.one;
		rect.offsetMin = offset;
		rect.offsetMax = offset;
		return rect;
	}

	/// <summary>
	/// Create a child RectTransform attached to another. The child will fill its parent by default.
	/// </summary>
	/// <param name="transform">Parent transform.</param>
	/// <param name="name">Name of child rect.</param>
	/// <param name="size">Size of child rect (relative to parent).</param>
	/// <param name="position">Position of child rect (relative to parent).</param>
	public static RectTransform AddUiChild( this Transform transform, string name, Vector2 size, Vector2 position )
	{
		return transform.AddUiChild( name, size, position, Vector2.zero );
	}

	/// <summary>
	/// Create a child RectTransform attached to another. The child will fill its parent by default.
	/// </summary>
	/// <param name="transform">Parent transform.</param>
	/// <param name="name">Name of child rect.</param>
	/// <param name="size">Size of child rect (relative to parent).</param>
	/// <param name="position">Position of child rect (relative to parent).</param>
	/// <param name="offset">Offset to apply.</param>
	public static RectTransform AddUiChild( this Transform transform, string name, Vector2 size, Vector2 position, Vector2 offset )
	{
		var obj = new GameObject( name );
		obj.layer = LayerMask.NameToLayer( "UI" );
		var rect = obj.AddComponent<RectTransform>();
		rect.SetParent( transform, false );
		// Anchors and pivot share one relative point, which pins that point of the child to the
		// same point of the parent: (1, 1) joins the top-right corners. With equal anchors,
		// sizeDelta is the full size in units.
		rect.anchorMin = position;
		rect.anchorMax = position;
		rect.pivot = position;
		rect.sizeDelta = size;
		rect.anchoredPosition = offset;
		return rect;
	}

	/// <summary>
	/// Gets all direct children of a transform.
	/// </summary>
	/// <returns>The children.</returns>
	/// <param name="transform">Transform.</param>
	public static List<Transform> GetChildren( this Transform transform )
	{
		// Returns a copy, so the hierarchy can change while the list is iterated.
		var list = new List<Transform>();
		foreach (Transform child in transform)
		{
			list.Add( child );
		}
		return list;
	}


	/// <summary>
	/// Walk the specified hierarchy.
	/// </summary>
	/// <param name="transform">Transform.</param>
	/// <param name="longName">If set to true use long name, default is to use transform name</param>
	public static IEnumerable<KeyValuePair<string, Transform>> Walk( this Transform transform, bool longName = false )
	{
		// Depth-first and pre-order, like the RectTransform Walk. Root A, child B and grandchild C
		// give keys "", "B", "B/C", or "A", "A/B", "A/B/C" with longName.
		var paths = new List<KeyValuePair<string, Transform>>();
		paths.Add( new KeyValuePair<string, Transform>( longName ? transform.name : string.Empty, transform ) );
		while (paths.Count > 0)
		{
			var parent = paths.TakeFirst();
			yield return parent;
			if (parent.Value == null)
			{
				continue;
			}
			var i = 0;
			foreach (Transform child in parent.Value)
			{
				var name = string.IsNullOrEmpty( parent.Key ) ? child.name : parent.Key + "/" + child.name;
				paths.Insert( i++, new KeyValuePair<string, Transform>( name, child ) );
			}
		}
	}

	/// <summary>
	/// ancestor must be current or one of its parents, and the ancestor's own scale is included.
	/// E.g. local scale 2 under a parent scaled 3, with the parent as ancestor, gives 6.
	/// </summary>
	public static Vector3 ScaleFrom( this Transform current, Transform ancestor )
	{
		var scale = current.localScale;
		while (current != ancestor)
		{
			current = current.parent;
			var parentScale = current.localScale;
			scale = new Vector3( scale.x * parentScale.x, scale.y * parentScale.y, scale.z * parentScale.z );
		}
		return scale;
	}

	/// <summary>
	/// Build a path -> hierarchy of parent names joined with '/'.
	/// </summary>
	/// <returns>The path.</returns>
	/// <param name="transform">Transform.</param>
	public static string Path( this Transform transform )
	{
		return transform.Path( 0 );
	}

	/// <summary>
	/// Build a path -> hierarchy of parent names joined with '/'.
	/// </summary>
	/// <returns>The path.</returns>
	/// <param name="transform">Transform.</param>
	/// <param name="skip">Skip the first 'n' entries.</param>
	public static string Path( this Transform transform, int skip )
	{
		Debug.Assert( skip >= 0, "oops!" );
		var parts = new List<string>();
		transform.Path( parts );
		// skip must not exceed the depth. E.g. Root/Panel/Label with skip 1 gives "Panel/Label".
		parts.RemoveRange( 0, skip );
		return parts.Join( '/' );
	}

	private static void Path( this Transform transform, List<string> parts )
	{
		var parent = transform.parent;
		if (parent != null)
		{
			// Recursing before adding puts the root name first.
			parent.Path( parts );
		}
		parts.Add( transform.name );
	}
}
