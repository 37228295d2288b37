/*
 * Holds one car variant's look as a Unity asset: mesh names for the body and each panel, a
 * material, colour and override-flag set per panel, window, wheel, decal and brake caliper
 * colours, and wheel camber and offsets. DiffersFrom compares two variants through reflection, and
 * AssetName turns a variant id into an asset name.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class CarVariant : ScriptableObject
{
	[Serializable]
	public struct PaintPropertyOverrides
	{
		public bool CustomFinish;

		public bool CustomColors;

		public bool NoDecals;

		public bool OverrideMaterial()
		{
			return CustomFinish || CustomColors || NoDecals;
		}
	}

	public const string BundlePrefix = "cars/variants/";

	public string Prefab;

	public string BaseMesh = string.Empty;

	public string BadgesMesh = string.Empty;

	public string DoorsMesh = string.Empty;

	public string WingMirrorMesh = string.Empty;

	public string SkirtsMesh = string.Empty;

	public string BootMesh = string.Empty;

	public string BonnetMesh = string.Empty;

	public string RoofMesh = string.Empty;

	public string SpoilerMesh = string.Empty;

	public string FrontBumperMesh = string.Empty;

	public string RearBumperMesh = string.Empty;

	public string FrontWingMesh = string.Empty;

	public string RearWingsMesh = string.Empty;

	/// <summary>
	/// The default material and colour pair sits beside one material, colour and override triple
	/// for each panel from doors to rear wings.
	/// </summary>
	public CarPaintLibrary.PaintMaterialProperties DefaultMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties DefaultColorProperties = new CarPaintLibrary.PaintColorProperties();

	public CarPaintLibrary.PaintMaterialProperties DoorMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties DoorColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides DoorPropertyOverrides;

	public CarPaintLibrary.PaintMaterialProperties WingMirrorMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties WingMirrorColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides WingMirrorPropertyOverrides;

	public CarPaintLibrary.PaintMaterialProperties SkirtsMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties SkirtsColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides SkirtPropertyOverrides;

	public CarPaintLibrary.PaintMaterialProperties BootMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties BootColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides BootPropertyOverrides;

	public CarPaintLibrary.PaintMaterialProperties BonnetMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties BonnetColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides BonnetPropertyOverrides;

	public CarPaintLibrary.PaintMaterialProperties RoofMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties RoofColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides RoofPropertyOverrides;

	public CarPaintLibrary.PaintMaterialProperties SpoilerMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties SpoilerColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides SpoilerPropertyOverrides;

	public CarPaintLibrary.PaintMaterialProperties FrontBumperMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties FrontBumperColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides FrontBumperPropertyOverrides;

	public CarPaintLibrary.PaintMaterialProperties RearBumperMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties RearBumperColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides RearBumperPropertyOverrides;

	public CarPaintLibrary.PaintMaterialProperties FrontWingMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties FrontWingColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides FrontWingPropertyOverrides;

	public CarPaintLibrary.PaintMaterialProperties RearWingMaterialProperties = new CarPaintLibrary.PaintMaterialProperties();

	public CarPaintLibrary.PaintColorProperties RearWingColorProperties = new CarPaintLibrary.PaintColorProperties();

	public PaintPropertyOverrides RearWingPropertyOverrides;

	public bool EnableWindowColors;

	public bool WindowTripleColors;

	/// <summary>
	/// Unlike the other colour entries, the window base colours start from explicit values rather
	/// than the parameterless constructor.
	/// </summary>
	public CarPaintLibrary.ColorProperties WindowBaseColors = new CarPaintLibrary.ColorProperties("None", new Color(0f, 0f, 0f, 0.25f), new Color(0.2f, 0.2f, 0.2f, 1f), 0.1f);

	public CarPaintLibrary.ColorProperties WindowColors1 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties WindowColors2 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties WindowColors3 = new CarPaintLibrary.ColorProperties();

	/// <summary>
	/// Front and rear wheels each carry three colour entries plus a flag for using all three.
	/// </summary>
	public bool SeparateWheelColors;

	public bool FrontWheelTripleColors;

	public CarPaintLibrary.ColorProperties FrontWheelColors1 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties FrontWheelColors2 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties FrontWheelColors3 = new CarPaintLibrary.ColorProperties();

	public bool RearWheelTripleColors;

	public CarPaintLibrary.ColorProperties RearWheelColors1 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties RearWheelColors2 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties RearWheelColors3 = new CarPaintLibrary.ColorProperties();

	public float FrontWheelCamber;

	public float RearWheelCamber;

	/// <summary>
	/// Front and rear offsets start equal in x and y and differ only in z.
	/// </summary>
	public Vector3 FrontWheelOffsets = new Vector3(0.9f, -0.35f, 1.25f);

	public Vector3 RearWheelOffsets = new Vector3(0.9f, -0.35f, -1.3f);

	public bool DecalQuadTint;

	public string DecalAlbedo = string.Empty;

	/// <summary>
	/// Four opacities, each starting at 1, beside the four decal tint entries.
	/// </summary>
	public Vector4 DecalOpacities = new Vector4(1f, 1f, 1f, 1f);

	public CarPaintLibrary.ColorProperties DecalQuadTint1 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties DecalQuadTint2 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties DecalQuadTint3 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties DecalQuadTint4 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties BrakeCaliperQuadTint1 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties BrakeCaliperQuadTint2 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties BrakeCaliperQuadTint3 = new CarPaintLibrary.ColorProperties();

	public CarPaintLibrary.ColorProperties BrakeCaliperQuadTint4 = new CarPaintLibrary.ColorProperties();

	/// <summary>
	/// Reads every public field of this object's runtime type from both objects and returns true at
	/// the first pair EqualValue reports unequal, false if none do. GetFields also returns public
	/// static fields, so the BundlePrefix constant is compared too, and it always matches.
	/// </summary>
	public bool DiffersFrom(CarVariant other)
	{
		FieldInfo[] fields = GetType().GetFields();
		foreach (FieldInfo fieldInfo in fields)
		{
			object value = fieldInfo.GetValue(this);
			object value2 = fieldInfo.GetValue(other);
			if (!value.EqualValue(fieldInfo.FieldType, value2))
			{
				return true;
			}
		}
		return false;
	}

	public static string AssetName(string carVariantId)
	{
		// Splits at the first slash only, so "a/b/c" gives "a" and "b/c" and the name "a__b/c".
		string[] array = carVariantId.Split('/', 2, StringSplitOptions.None);
		if (array.Length < 2)
		{
			// Warns when the id contains no slash.
			Debug.LogWarning("carVariantId: {0} has a bad format", carVariantId);
		}
		return string.Format("{0}__{1}", array.ToArray());
	}
}
