// Stand-in for Unity's UnityEngine.ShaderVariantCollection (no Unity here, no shaders to compile): a set of variants; WarmUp does nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public sealed class ShaderVariantCollection : Object
	{
		public struct ShaderVariant
		{
			public Shader shader;
			public PassType passType;
			public string[] keywords;
		}

		readonly List<ShaderVariant> m_variants = new List<ShaderVariant>();

		public bool isWarmedUp { get; private set; }

		public bool Add(ShaderVariant variant)
		{
			if (Contains(variant))
				return false;
			m_variants.Add(variant);
			return true;
		}

		public bool Contains(ShaderVariant variant)
		{
			return m_variants.Any(v => Same(v, variant));
		}

		public void WarmUp()
		{
			isWarmedUp = true;
		}

		static bool Same(ShaderVariant a, ShaderVariant b)
		{
			var ka = a.keywords ?? new string[0];
			var kb = b.keywords ?? new string[0];
			return a.shader == b.shader && a.passType == b.passType && new HashSet<string>(ka).SetEquals(kb);
		}
	}
}
