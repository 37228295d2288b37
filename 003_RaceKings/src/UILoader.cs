/*
 * Creates the persistent race HUD when this object wakes and shows it at once.
 */
using UnityEngine;

public class UILoader : MonoBehaviour
{
	void Awake()
	{
		UI.Load();
        UI.Instance.Enable(true);
	}
}
