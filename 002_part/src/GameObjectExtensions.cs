/*
 * GameObject helpers: the AddUiChild and Path overloads forward to Transform extensions of the
 * same name, while the rest walk the hierarchy, filter components by assignability or fade an
 * object. SetAllLayers and SetHideFlags recurse depth-first through every descendant, IsAncestorOf
 * climbs parents instead, and CrossFadeAlpha picks what to fade from the components present.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class GameObjectExtensions
{
    public static RectTransform AddUiChild(this GameObject gameObject, string name)
    {
        return gameObject.transform.AddUiChild(name);
    }

    public static RectTransform AddUiChild(this GameObject gameObject, string name, Vector2 offset)
    {
        return gameObject.transform.AddUiChild(name, offset);
    }

    public static RectTransform AddUiChild(this GameObject gameObject, string name, Vector2 size, Vector2 position)
    {
        return gameObject.transform.AddUiChild(name, size, position);
    }

    public static RectTransform AddUiChild(this GameObject gameObject, string name, Vector2 size, Vector2 position, Vector2 offset)
    {
        return gameObject.transform.AddUiChild(name, size, position, offset);
    }
    
    public static void SetAllLayers(this GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach (Transform tr in obj.transform)
        {
            SetAllLayers(tr.gameObject, layer);
        }
    }

    /// <summary>
    /// Lazily yields only direct children, in transform order; grandchildren are not visited.
    /// </summary>
    public static IEnumerable<GameObject> Children(this GameObject parent)
    {
        foreach (Transform child in parent.transform)
            yield return child.gameObject;
    }

    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        var component = gameObject.GetComponent<T>();
        return (component != null) ? component : gameObject.AddComponent<T>();
    }

    public static string Path(this GameObject obj)
    {
        return obj.transform.Path();
    }

    public static string Path(this GameObject obj, int skip)
    {
        return obj.transform.Path(skip);
    }
    
    /// <summary>
    /// T may be any class or interface; every component on the object is tested with an is-check
    /// and the matches are cast to T.
    /// </summary>
    public static T[] GetComponentsAssignableTo<T>(this GameObject gameObject) where T : class
    {
        return gameObject.GetComponents<Component>().Where(x => x is T).Cast<T>().ToArray();
    }

    /// <summary>
    /// Same filter over GetComponentsInChildren, which covers the object itself as well as its
    /// descendants.
    /// </summary>
    public static T[] GetComponentsInChildrenAssignableTo<T>(this GameObject gameObject) where T : class
    {
        return gameObject.GetComponentsInChildren<Component>().Where(x => x is T).Cast<T>().ToArray();
    }

    public static bool IsAncestorOf(this GameObject obj, Component component)
    {
        if (component == null)
            return false;
        return obj.IsAncestorOf(component.gameObject);
    }

    /// <summary>
    /// The do-while tests other itself before climbing, so an object counts as its own ancestor,
    /// e.g. obj.IsAncestorOf(obj) is true; false comes back once the root's null parent is reached.
    /// </summary>
    public static bool IsAncestorOf(this GameObject obj, GameObject other)
    {
        if (other == null)
            return false;
        var transform = other.transform;
        do
        {
            if (transform.gameObject == obj)
                return true;
            transform = transform.parent;
        } while (transform != null);
        return false;
    }

    public static void SetHideFlags(this GameObject obj, HideFlags flags)
    {
        obj.hideFlags = flags;
        foreach (Transform tr in obj.transform)
        {
            SetHideFlags(tr.gameObject, flags);
        }
    }

    /// <summary>
    /// A CanvasGroup takes precedence over a Graphic, and setActive is forwarded only to the
    /// CanvasGroup path; when neither exists, alpha 0 deactivates the object and any other alpha
    /// activates it, with no fade.
    /// </summary>
    public static void CrossFadeAlpha(this GameObject gameobject, float alpha, float duration, bool ignoreTimeScale, bool setActive = false)
    {
        var canvasGroup = gameobject.GetComponent<CanvasGroup>();
        var graphic = gameobject.GetComponent<Graphic>();
        if (canvasGroup != null)
        {
            canvasGroup.CrossFadeAlpha(alpha, duration, ignoreTimeScale, setActive);
        }
        else if (graphic != null)
        {
            graphic.CrossFadeAlpha(alpha, duration, ignoreTimeScale);
        }
        else if (setActive)
        {
            gameobject.SetActive(alpha != 0);
        }
    }
}
