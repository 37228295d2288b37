// Stand-in for Tazman-Audio Fabric's GroupComponent (no audio here): a Component that holds values.
namespace Fabric
{
	public class GroupComponent : Component
	{
	}
}
