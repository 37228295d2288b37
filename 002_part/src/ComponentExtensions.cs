using UnityEngine;

public static class ComponentExtensions
{
    public static RectTransform AddUiChild(this Component component, string name)
    {
        return component.transform.AddUiChild(name);
    }
    
    public static RectTransform AddUiChild(this Component component, string name, Vector2 offset)
    {
        return component.transform.AddUiChild(name, offset);
    }

    public static RectTransform AddUiChild(this Component component, string name, Vector2 size, Vector2 position)
    {
        return component.transform.AddUiChild(name, size, position);
    }

    public static RectTransform AddUiChild(this Component component, string name, Vector2 size, Vector2 position, Vector2 offset)
    {
        return component.transform.AddUiChild(name, size, position, offset);
    }

    public static TComponent AddComponent<TComponent>(this Component component) where TComponent : Component
    {
        return component.gameObject.AddComponent<TComponent>();
    }

    /// <summary>
    /// Returns the highest TComponent on this object or any ancestor, or null when there is none.
    /// </summary>
    public static TComponent GetParentmostComponent<TComponent>(this Component component) where TComponent : Component
    {
        // Get the first component
        var parent = component.GetComponentInParent<TComponent>();
        if (parent == null)
            return null;

        // Progressively get the parents
        for (;;)
        {
            // The next search starts at the parent because GetComponentInParent also checks the
            // object itself and would return the same component forever.
            var parentTransform = parent.transform.parent;
            if (parentTransform == null)
                return parent;
            // For Canvas (T) / Panel / Group (T) / Image, the first hit from Image is Group, then
            // Canvas, which has no parent.
            var grandparent = parentTransform.GetComponentInParent<TComponent>();
            if (grandparent == null)
                return parent;
            parent = grandparent;
        }
    }
    
    /// <summary>
    /// Gets the path from the root (no leading slash), e.g. Canvas/Panel/Image
    /// </summary>
    /// <param name="component">Component to get the path for.</param>
    /// <returns>Path from the root, e.g. Canvas/Panel/Image</returns>
    public static string Path(this Component component)
    {
        return component.transform.Path();
    }

    /// <summary>
    /// Gets the path from the root (no leading slash), with levels skipped.
    /// </summary>
    /// <param name="component">Component to get the path for.</param>
    /// <param name="skip">Number of levels to skip.</param>
    public static string Path(this Component component, int skip)
    {
        return component.transform.Path(skip);
    }
}
