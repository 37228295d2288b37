/*
 * Exposes one colour shader property through a ColourPicker control, whose picks are written
 * straight to the material.
 */
using UnityEngine;

public class ShaderColour : ShaderProperty<Color>
{
    public bool Alpha
    {
        get;
        private set;
    }

    public ShaderColour( string name, Color initial, bool alpha = false) : base( name)
    {
        Initial = initial;
        Alpha = alpha;
    }

    public override UiControl GetUiControl(RectTransform overlayParent)
    { 
        // The picker is built once from the Resources prefab and cached in Control, so later calls
        // return the same instance.
        if (Control == null)
        {
            GameObject prefab = Resources.Load<GameObject>("ColourPicker");

            ColourPicker picker = GameObject.Instantiate<GameObject>(prefab).GetComponent<ColourPicker>();
            picker.Initialise( overlayParent, Name, Initial, (Color val) => SetValue(val));
            Control = picker;
        }

        return Control;
    }

    protected override void SetValue(Color value)
    {
        // Without a material the value is dropped, not stored.
        if (mMaterial != null)
        {
            mMaterial.SetColor(Name, value);
        }
    }

    // Need to know what value to start with.
    Color Initial;
}
