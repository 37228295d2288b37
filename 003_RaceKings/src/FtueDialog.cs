using UnityEngine;
using UnityEngine.UI;

// The mentor's FTUE dialog: a title and a text, tap to continue.
public class FtueDialog : IDialogBoxSettings
{
	public string _Title;
	public string Text { get; private set; }

	private readonly string[] Buttons = { "TEXT_TAP_TO_CONTINUE" };
	private readonly Button.ButtonClickedEvent[] Actions = { new Button.ButtonClickedEvent() };

	public FtueDialog(string titleLoctag, string textLoctag)
	{
		_Title = titleLoctag;
		Text = textLoctag;
		Actions[0].AddListener(() => AudioManager.PlaySfx(SFX.UI.Select));
	}

	public string PrefabName { get { return "DialogBox_Mentor"; } }
	public string Title { get { return _Title; } }
	public Sprite Image { get { return null; } }
	public string[] ButtonText { get { return Buttons; } }
	public ButtonCostAndType[] ButtonCost { get { return null; } }
	public bool[] ButtonTranslate { get { return null; } }
	public Button.ButtonClickedEvent[] ButtonActions { get { return Actions; } }
	public bool[] DestroyOnAction { get { return null; } }
	public bool DisableAutoTranslate { get { return false; } }
	public bool IsErrorMessage { get { return false; } }
	public string UntranslatedAnalyticsText { get { return Text; } }
	public DialogTestdroidAction TestdroidAction { get { return DialogTestdroidAction.Button0; } }
}
