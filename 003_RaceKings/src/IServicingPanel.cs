// A panel of the servicing screen that shows the active car at a servicing level.
public interface IServicingPanel
{
	void UpdateInfo(ServicingScreen servicingScreen, Car car, float servicingLevel);
}
