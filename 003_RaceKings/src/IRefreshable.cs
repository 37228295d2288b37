// A panel that can redraw itself from the current data.
public interface IRefreshable
{
	void Refresh();
}
