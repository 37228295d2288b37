// A dialog box's buttons by position (DialogBoxSettings.OptionToTriggerOnBackButton takes its index).
public enum eDialogBoxButton
{
	Left = 0,
}

// What a Testdroid run does when a dialog box gets focus.
public enum DialogTestdroidAction
{
	Nothing,
	Button0,
}
