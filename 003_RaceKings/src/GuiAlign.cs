// Where a layout group puts its contents along its length.
public enum GuiAlign
{
	None,
	Left,
	Centre,
}
