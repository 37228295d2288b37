/*
 * Base for UI controls with a title, a callback hook and RectTransform access.
 */
using UnityEngine.UI;

public abstract class UiControl : UnityEngine.MonoBehaviour
{
	public Text Title;

	public abstract void InvokeCallback ();

	public UnityEngine.RectTransform rectTransform { get { return transform as UnityEngine.RectTransform; } }
}
