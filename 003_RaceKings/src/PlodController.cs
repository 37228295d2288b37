// Camera level-of-detail switch: during a race only the active cameras update.
public static class PlodController
{
	public static bool AllowAllCamerasUpdate = true;
}
