using RaceKings.CameraSequencer;

// HubCamera's camera sequence (waits for CameraSequencer, which waits for CameraShot).
public partial class HubCamera
{
	public CameraSequencer HubscreenCameraSequencer;
}
