/*
 * Level-up dialog that shows the old level, the new level and the current cash limit.
 */
using UnityEngine;
using UnityEngine.UI;


public class DialogBoxLevelUp : DialogBox
{
	//----------------
	// Inspector Data
	//----------------
	[Header("DialogBoxLevelUp")]
	[SerializeField] private Text OldLevelText;
	[SerializeField] private Text NewLevelText;
	[SerializeField] private Text CashCapText;	

	public void SetLevel(int level)
	{
		// Assumes exactly one level was gained: passing 5 shows 4 as the old level.
		OldLevelText.text = (level - 1).ToString();
		NewLevelText.text = level.ToString();
		
		CashCapText.text = Language.Format("TEXT_LEVEL_UP_NEW_CASH_LIMIT", Currency.Soft(CurrencyManager.CashLimit));
	}
}
