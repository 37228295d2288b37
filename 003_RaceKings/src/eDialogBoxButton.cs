// A dialog box's buttons by position (DialogBoxSettings.OptionToTriggerOnBackButton takes its index).
public enum eDialogBoxButton
{
	Left = 0,
}
