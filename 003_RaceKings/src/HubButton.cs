using UnityEngine;
using UnityEngine.UI;

// A hub screen button with a badge showing how many things wait behind it.
public class HubButton : Button
{
	[SerializeField]
	private GameObject NotificationBadge;
	[SerializeField]
	private Text NotificationText;

	public void SetNotificationCount(int count)
	{
		if (NotificationBadge != null)
		{
			NotificationBadge.SetActive(count > 0);
		}
		if (NotificationText != null)
		{
			NotificationText.text = count.ToString();
		}
	}
}
