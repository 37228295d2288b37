/*
 * Base for a named shader parameter bound to at most one material at a time; Enable and Disable
 * only swap that reference, so SetValue in subclasses must handle it being null.
 */
using UnityEngine;

public interface IShaderProperty
{
	string Name { get; }

	void Enable(Material material);
	void Disable();

	UiControl GetUiControl(RectTransform overlayParent);
}

public abstract class ShaderProperty<T> : IShaderProperty
{
	public string Name { get; private set; }

	protected Material mMaterial;
	protected T mInitial;
	protected UiControl Control;

	public abstract UiControl GetUiControl(RectTransform overlayParent);
	protected abstract void SetValue(T value);

	protected ShaderProperty(string name)
	{
		Name = name;
	}

	public void Enable(Material material)
	{
		mMaterial = material;
	}

	public void Disable()
	{
		mMaterial = null;
	}
}
