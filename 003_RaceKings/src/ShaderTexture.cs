/*
 * Texture shader parameter written to the bound material's texture slot; it builds no UI control,
 * so GetUiControl returns the unset cached field.
 */
using UnityEngine;

public class ShaderTexture : ShaderProperty<Texture2D>
{
	public ShaderTexture(string name) : base(name)
	{
	}

	public override UiControl GetUiControl(RectTransform overlayParent)
	{
		if (Control == null)
		{
			Debug.LogWarning("Implement me!");
		}

		return Control;
	}

	protected override void SetValue(Texture2D value)
	{
		if (mMaterial != null)
		{
			mMaterial.SetTexture(Name, value);
		}
	}
}
