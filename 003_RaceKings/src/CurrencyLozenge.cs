/*
 * Shows a currency amount as an icon plus formatted text, and hides itself when there is nothing
 * positive to show. DisplayCurrency picks the cash or gold sprite, sets the text and stores the
 * value. LateUpdate tints the icon with the enclosing Button's disabled or normal colour so it
 * matches the button's state.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyLozenge : MonoBehaviour
{
	[SerializeField]
	private Image CurrencyImage;

	[SerializeField]
	private Text CurrencyText;

	[SerializeField]
	private Sprite CashSprite;

	[SerializeField]
	private Sprite GoldSprite;

	private Button ParentButton;

	public long CurrentlyDisplayedValue { get; private set; }

	private void Awake()
	{
		ParentButton = base.transform.GetComponentInParent<Button>();
		// The value is still zero here unless DisplayCurrency set it before this first activation,
		// in which case the lozenge stays visible.
		if (CurrentlyDisplayedValue <= 0)
		{
			base.gameObject.SetActive(false);
		}
	}

	private void LateUpdate()
	{
		PhaseTimer.LateUpdateStart("CurrencyLozenge");
		if (ParentButton != null)
		{
			if (!ParentButton.interactable)
			{
				CurrencyImage.color = ParentButton.colors.disabledColor;
			}
			else
			{
				CurrencyImage.color = ParentButton.colors.normalColor;
			}
		}
		PhaseTimer.LateUpdateStop("CurrencyLozenge");
	}

	public void DisplayCurrency(long value, Currency.eType type = Currency.eType.Cash, bool scale = true)
	{
		// Zero or negative amounts hide the lozenge and reset the stored value, so the Awake check
		// and callers see zero.
		if (value <= 0)
		{
			CurrentlyDisplayedValue = 0L;
			base.gameObject.SetActive(false);
			return;
		}
		switch (type)
		{
		case Currency.eType.Cash:
			CurrencyImage.sprite = CashSprite;
			break;
		case Currency.eType.Gold:
			CurrencyImage.sprite = GoldSprite;
			break;
		}
		if (scale)
		{
			CurrencyText.text = value.Scale(true, 4);
		}
		else
		{
			CurrencyText.text = value.Scale(false, 10);
		}
		CurrentlyDisplayedValue = value;
		base.gameObject.SetActive(true);
	}
}
