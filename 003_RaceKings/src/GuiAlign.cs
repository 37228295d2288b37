public enum GuiAlign
{
	None,
	Left,
	Centre,
}
