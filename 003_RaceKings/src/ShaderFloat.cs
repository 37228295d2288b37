/*
 * Exposes a float shader parameter as a slider. The FloatRange prefab is instantiated once, on
 * first request, with the start value, range and SetValue as callback, then cached for reuse.
 */
using UnityEngine;

public class ShaderFloat : ShaderProperty<float>
{
	public float Minimum { get; private set; }
	public float Maximum { get; private set; }

	private float Initial;

	public ShaderFloat(string name, float initial, float minimum=0f, float maximum=1f) : base(name)
	{
		Initial = initial;
		Minimum = minimum;
		Maximum = maximum;
	}

	public override UiControl GetUiControl(RectTransform overlayParent)
	{
		if (Control == null)
		{
			var slider = Resources.Load<GameObject>("FloatRange");
			var instance = GameObject.Instantiate(slider).GetComponent<FloatRange>();

			instance.Initialise(Name, Initial, Minimum, Maximum, SetValue);

			Control = instance;
		}

		return Control;
	}

	protected override void SetValue(float value)
	{
		// Values arriving while no material is bound are dropped, not stored.
		if (mMaterial != null)
		{
			mMaterial.SetFloat(Name, value);
		}
	}
}
