// Stand-in for Tazman-Audio Fabric's RegionAudioComponent (no audio here): nothing plays, so no region is current.
namespace Fabric
{
	public class RegionAudioComponent : Component
	{
		bool Paused;

		public void GetCurrentRegion(out string name, out float frequency, out float offsetStart, out float offsetEnd)
		{
			name = string.Empty;
			frequency = 0f;
			offsetStart = 0f;
			offsetEnd = 0f;
		}

		public void Pause(bool pause)
		{
			Paused = pause;
		}
	}
}
