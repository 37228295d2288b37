// Stand-in for Tazman-Audio Fabric's Component (no audio here): holds its volume, pitch and mute; plays nothing.
namespace Fabric
{
	public class Component : UnityEngine.MonoBehaviour
	{
		public bool Mute { get; set; }

		public float Volume { get; set; } = 1f;

		public float Pitch { get; set; } = 1f;

		public void SetVolume(float volume)
		{
			Volume = volume;
		}
	}
}
