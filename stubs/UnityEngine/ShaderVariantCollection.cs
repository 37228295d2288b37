// Stand-in for Unity's UnityEngine.ShaderVariantCollection (no Unity here, no shaders to compile): a set of variants; WarmUp does nothing.
using System;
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

			public ShaderVariant(Shader shader, PassType passType, params string[] keywords)
			{
				this.shader = shader;
				this.passType = passType;
				this.keywords = keywords;
			}
		}

		readonly List<ShaderVariant> m_variants = new List<ShaderVariant>();

		public int shaderCount { get { return m_variants.Select(v => v.shader).Distinct().Count(); } }
		public int variantCount { get { return m_variants.Count; } }
		public bool isWarmedUp { get; private set; }

		public bool Add(ShaderVariant variant)
		{
			if (Contains(variant))
				return false;
			m_variants.Add(variant);
			return true;
		}

		public bool Remove(ShaderVariant variant)
		{
			return m_variants.RemoveAll(v => Same(v, variant)) > 0;
		}

		public bool Contains(ShaderVariant variant)
		{
			return m_variants.Any(v => Same(v, variant));
		}

		public void Clear()
		{
			m_variants.Clear();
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
