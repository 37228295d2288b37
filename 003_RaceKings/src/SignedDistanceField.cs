/*
 * Renders a signed-distance-field graphic with a shader picked from a menu and shows controls for
 * that shader's parameters. Choosing an entry calls SetShader, which builds a new material,
 * unbinds and clears the old shader's controls, then binds each new property and places its
 * control in the left column first, then the right. Update shows the target's zoom.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SignedDistanceField : MonoBehaviour
{
	public InteractiveGraphic Target;

	public Text Info;

	public List<Texture2D> Textures;

	public ControlContainer LeftControls;
	public ControlContainer RightControls;

	public RectTransform UnusedControls;
	public RectTransform OverlayParent;

	/// <summary>
	/// Property objects are static and appear in several lists, so one instance and its cached
	/// control serve every shader that uses that name.
	/// </summary>
	private static ShaderTexture MainTexture = new ShaderTexture("MainTexture");
	private static ShaderColour ForegroundColour = new ShaderColour("ForegroundColour", Color.black, false);
	private static ShaderColour BackgroundColour = new ShaderColour("BackgroundColour", Color.white, false);
	private static ShaderFloat Threshold = new ShaderFloat("Threshold", 0.5f, 0.3f, 0.7f);
	private static ShaderFloat Thickness = new ShaderFloat("Thickness", 0.1f, 0f, 0.2f);

	private static ShaderColour ShadowColour = new ShaderColour("ShadowColour", new Color(0.8f, 0.8f, 0.8f), false);
	private static ShaderFloat ShadowThreshold = new ShaderFloat("ShadowThreshold", 0.5f, 0.3f, 0.7f);
	private static ShaderFloat ShadowOffsetX = new ShaderFloat("ShadowOffsetX", 0.01f, -0.1f, 0.1f);
	private static ShaderFloat ShadowOffsetY = new ShaderFloat("ShadowOffsetY", -0.01f, -0.1f, 0.1f);

	private static Dictionary<SdfShader, List<IShaderProperty>> Properties = new Dictionary<SdfShader, List<IShaderProperty>>()
	{
		{
			SdfShader.Alpha, new List<IShaderProperty>()
			{
				MainTexture,
				ForegroundColour,
				BackgroundColour,
				Threshold
			}
		},
		{
			SdfShader.Outline, new List<IShaderProperty>()
			{
				MainTexture,
			ForegroundColour,
			BackgroundColour,
			Threshold,
			Thickness
			}
		},
		{
			SdfShader.Raw, new List<IShaderProperty>()
			{
				MainTexture,
			ForegroundColour,
			BackgroundColour,
			Threshold
			}
		},
		{
			SdfShader.RawOutline, new List<IShaderProperty>()
			{
				MainTexture,
			ForegroundColour,
			BackgroundColour,
			Threshold,
			Thickness
			}
		},
		{
			SdfShader.Shadow, new List<IShaderProperty>()
			{
				MainTexture,
			ForegroundColour,
			BackgroundColour,
			Threshold,
			Thickness,
			ShadowColour,
			ShadowThreshold,
			ShadowOffsetX,
			ShadowOffsetY
			}
		},
		{
			SdfShader.Texturing, new List<IShaderProperty>()
			{
				MainTexture,
			ForegroundColour,
			BackgroundColour
			}
		}
	};

	private EnumChoice ShaderMenu;
	private SdfShader CurrentShader;

	private void Awake()
	{
		UI.Load();
		UI.Instance.Enable(false);

		//	Create an enum chooser
		var enumPrefab = Resources.Load<GameObject>("EnumChoice");
		ShaderMenu = GameObject.Instantiate(enumPrefab).GetComponent<EnumChoice>();
	}

	private void Start()
	{
		ShaderMenu.Initialise<SdfShader>(OverlayParent, "Shader", SetShader);
	}

	/// <summary>
	/// Tries the right column only once the left reports it is full; if neither accepts, only an
	/// error is logged.
	/// </summary>
	private void AddControl(UiControl control)
	{
		if (!LeftControls.AddControl(control))
		{
			if (!RightControls.AddControl(control))
			{
				Debug.LogError("No more room for control");
			}
		}
	}

	private void SetShader(int index)
	{
		var shader = (SdfShader)index;
		// For example SdfShader.Outline resolves to "SDF/SdfOutline"; a name that is not found
		// returns before anything changes.
		var name = string.Format("SDF/Sdf{0}", shader);
		var m = Shader.Find(name);
		if (m == null)
		{
			Debug.LogError("Shader \"{0}\" not found", name);
			return;
		}

		var material = new Material(m);
		// Textures must hold at least one entry; only the first is used.
		material.SetTexture("MainTexture", Textures[0]);
		Target.material = material;

		// Clearing must run before setup: shared properties sit in both lists, so disabling after
		// enabling would unbind them from the new material. On the first call CurrentShader still
		// holds the enum's default value.
		ClearShaderControls(CurrentShader);
		SetupShaderControls(shader, material);

		CurrentShader = shader;
	}

	private void ClearShaderControls(SdfShader shader)
	{
		foreach (var prop in Properties[shader])
		{
			prop.Disable();
		}

		// Controls go to UnusedControls and the menu is re-added ahead of the new property
		// controls.
		LeftControls.Clear(UnusedControls);
		RightControls.Clear(UnusedControls);
		AddControl(ShaderMenu);
	}

	private void SetupShaderControls(SdfShader shader, Material material)
	{
		foreach (var prop in Properties[shader])
		{
			prop.Enable(material);

			// Controls are cached per property, so this returns the same control each time the
			// property is set up; null results, as from ShaderTexture, are skipped.
			var control = prop.GetUiControl(OverlayParent);
			if (control != null)
			{
				AddControl(control);

				// Invoked after Enable so a callback that reaches SetValue finds the new material
				// bound.
				control.InvokeCallback();
			}
		}
	}

	private void Update()
	{
		Info.text = string.Format("Zoom: {0}", Target.Zoom);
	}
}
