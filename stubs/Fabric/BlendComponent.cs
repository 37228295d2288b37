// Stand-in for Tazman-Audio Fabric's BlendComponent (no audio here): gives the Fabric components of its children.
using System.Collections.Generic;

namespace Fabric
{
	public class BlendComponent : Component
	{
		public Component[] GetChildComponents()
		{
			var children = new List<Component>();
			for (int i = 0; i < transform.childCount; i++)
			{
				Component child = transform.GetChild(i).GetComponent<Component>();
				if (child != null)
				{
					children.Add(child);
				}
			}
			return children.ToArray();
		}
	}
}
