using UnityEngine;
using UnityEngine.UI;

// What a dialog box is set up from: made in code (DialogBoxSettings, FtueDialog) or on a screen (DialogBoxSettingsBehaviour).
public interface IDialogBoxSettings
{
	string PrefabName { get; }
	string Title { get; }
	string Text { get; }
	Sprite Image { get; }
	string[] ButtonText { get; }
	ButtonCostAndType[] ButtonCost { get; }
	bool[] ButtonTranslate { get; }
	Button.ButtonClickedEvent[] ButtonActions { get; }
	bool[] DestroyOnAction { get; }
	bool DisableAutoTranslate { get; }
	bool IsErrorMessage { get; }
	string UntranslatedAnalyticsText { get; }
	DialogTestdroidAction TestdroidAction { get; }
}
