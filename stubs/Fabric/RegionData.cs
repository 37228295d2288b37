// Stand-in for Tazman-Audio Fabric's RegionData: the name of a region of an audio clip.
namespace Fabric
{
	[System.Serializable]
	public class RegionData
	{
		protected string _regionName;
	}
}
