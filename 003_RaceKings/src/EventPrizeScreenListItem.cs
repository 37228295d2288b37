/*
 * Holds one prize row's label, image and image layout element.
 */
using UnityEngine;
using UnityEngine.UI;


public class EventPrizeScreenListItem : MonoBehaviour
{
	[SerializeField] private Text PrizeText;
	public Image PrizeImage;
	public LayoutElement PrizeImageLayoutElement;

	public void SetText( string text )
	{
		PrizeText.text = text;
	}
}
