// What Testdroid does when a dialog box gets the focus.
public enum DialogTestdroidAction
{
	Nothing,
	Button0,
}
