/*
 * Loads a car model prefab from its bundle and reattaches references to shared assets that the
 * bundle stores externally, resolving them from CommonAssets. StartLoad requests the bundle's
 * reference list and the prefab; when the prefab arrives, ModelLoaded walks the hierarchy
 * depth-first, filling null renderer material slots and assigning MonoBehaviour fields by
 * reflection, removing each resolved reference from References. Whatever remains is then treated
 * as texture properties on materials collected during the walk, or is reported as an error.
 * CommonAssets must be set before StartLoad, and the loader disposes itself after invoking the
 * success callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class CarModelLoader : BundleLoader
{
	private List<AssetReference> References;

	private Dictionary<string, Material> Materials;

	private GameObject Model;

	public CommonCarAssets CommonAssets { private get; set; }

	public CarModelLoader()
	{
		Debug.Assert(false, "C# can get fucked");
	}

	public CarModelLoader(string name)
		: base(name)
	{
	}

	public CarModelLoader(string name, string hashOrUrl)
		: base(name, hashOrUrl)
	{
	}

	public override void Dispose()
	{
		base.Dispose();
		References = null;
		Materials = null;
		Model = null;
	}

	/// <summary>
	/// ModelLoaded reads References, which only the first request fills, so the reference list has
	/// to be in place before the prefab callback runs.
	/// </summary>
	public void StartLoad(string modelName, Action<GameObject> success, Action<string, string> failure)
	{
		StartLoad("references", delegate(BundleReferences refs)
		{
			References = refs.References;
		}, failure);
		StartLoad<GameObject>(modelName, delegate(GameObject model)
		{
			ModelLoaded(model, success);
		}, failure);
	}

	private void ModelLoaded(GameObject model, Action<GameObject> callback)
	{
		Model = model;
		Materials = new Dictionary<string, Material>();
		Info("Fixing GameObject hierarchy:");
		Depth++;
		FixGameObject(model);
		Depth--;
		FixRemainingReferences();
		// The callback runs before Dispose, which clears References, Materials and Model.
		callback(model);
		Dispose();
	}

	private void FixGameObject(GameObject gameObj)
	{
		if (gameObj == null)
		{
			return;
		}
		Info(gameObj, "{0}: GameObject", gameObj.Path().Quote());
		Depth++;
		Component[] components = gameObj.GetComponents<Component>();
		foreach (Component component in components)
		{
			// Renderers get material-slot fixes and MonoBehaviours get field fixes; any other
			// component type is skipped.
			if (component is Renderer)
			{
				FixRenderer(gameObj, (Renderer)component);
				continue;
			}
			MonoBehaviour monoBehaviour = component as MonoBehaviour;
			if (monoBehaviour != null)
			{
				FixMonoBehaviour(gameObj, monoBehaviour);
			}
		}
		foreach (Transform child in gameObj.transform)
		{
			FixGameObject(child.gameObject);
		}
		Depth--;
	}

	private void FixRenderer(GameObject gameObj, Renderer renderer)
	{
		int materialCount = renderer.sharedMaterials.Length;
		Info(gameObj, "{0}: {1} has {2}:", gameObj.Path().Quote(), renderer.GetType().Name, materialCount.Item("material"));
		Depth++;
		for (int i = 0; i < materialCount; i++)
		{
			Material material = renderer.sharedMaterials[i];
			// A null slot marks a material stored outside this bundle, to be filled from common
			// assets.
			if (material == null)
			{
				FixRendererMaterial(renderer, i);
				continue;
			}
			FixMaterial(material);
			string name = material.name;
			// Recorded by name, first occurrence kept, so FixRemainingReferences can find the
			// material that a texture reference starts from.
			if (!Materials.ContainsKey(name))
			{
				Materials[name] = material;
			}
		}
		Depth--;
	}

	private void FixRendererMaterial(Renderer renderer, int materialIndex)
	{
		// For slot 1 of a MeshRenderer this matches a reference whose source field joins to
		// "<renderer path>/MeshRenderer/m_Materials[1]".
		string fieldName = string.Format("m_Materials[{0}]", materialIndex);
		string fieldPath = string.Format("{0}/{1}/{2}", renderer.Path(), renderer.GetType().Name, fieldName);
		for (int i = 0; i < References.Count; i++)
		{
			AssetReference assetReference = References[i];
			if (assetReference.SourceAsset.Type != "GameObject")
			{
				continue;
			}
			string sourcePath = assetReference.SourceField.Join("/");
			if (!(sourcePath == fieldPath))
			{
				continue;
			}
			Material commonMaterial = CommonAssets.Material(assetReference.TargetAsset.Name);
			if (commonMaterial == null)
			{
				Error(renderer, "Bundle {0} contains an external reference to {1}, but that's not in {2}\nThe source field is {3}", Name.Quote(), assetReference.TargetAsset, "cars/models/common_assets".Quote(), assetReference.SourceField.QuoteJoin(" → "));
				// If the common material is missing, the slot stays null and the reference stays
				// in the list, to be reported again by FixRemainingReferences.
				break;
			}
			Info(renderer, "Setting material {0} to {1}", materialIndex, ValueUtils.ToString(commonMaterial));
			// sharedMaterials returns a copy of the array, so the edited array has to be assigned
			// back for the change to take effect.
			Material[] sharedMaterials = renderer.sharedMaterials;
			sharedMaterials[materialIndex] = commonMaterial;
			renderer.sharedMaterials = sharedMaterials;
			References.RemoveAt(i);
			break;
		}
	}

	private void FixMonoBehaviour(GameObject gameObj, MonoBehaviour monoBehaviour)
	{
		Type type = monoBehaviour.GetType();
		// The prefix matches every field reference of this component type at this object path.
		string pathPrefix = string.Format("{0}/{1}/", gameObj.Path(), type.Name);
		Info(gameObj, "{0}: {1} MonoBehaviour", gameObj.Path().Quote(), type.Name);
		Depth++;
		for (int i = 0; i < References.Count; i++)
		{
			AssetReference assetReference = References[i];
			if (assetReference.SourceAsset.Type != "GameObject")
			{
				continue;
			}
			string sourcePath = assetReference.SourceField.Join("/");
			if (!sourcePath.StartsWith(pathPrefix))
			{
				continue;
			}
			string fieldName = assetReference.SourceField.Last();
			// Element references end with an index such as "[2]"; they are left in the list and
			// reported again later.
			if (fieldName.EndsWith("]"))
			{
				Error("Array/list fixing not implemented! ({0})", assetReference);
				continue;
			}
			// Called without binding flags, so only public fields are found.
			FieldInfo field = type.GetField(fieldName);
			if (field == null)
			{
				Error(gameObj, "Failed to get field {0}.{1} in order to fix reference:\n{2}", type.Name, fieldName, assetReference);
				continue;
			}
			Type targetType = null;
			object targetValue = null;
			AssetInfo targetAsset = assetReference.TargetAsset;
			switch (targetAsset.Type)
			{
				case "Material":
					targetType = typeof(Material);
					targetValue = CommonAssets.Material(targetAsset.Name);
					break;
				case "Texture2D":
					targetType = typeof(Texture2D);
					targetValue = CommonAssets.Texture(targetAsset.Name);
					break;
				default:
					Error(gameObj, "Target asset is of unsupported type {0} while trying to fix reference:\n{1}", targetAsset.Type.Quote(), assetReference);
					continue;
			}
			// Requires an exact type match, so a field declared as a base type such as Texture is
			// rejected.
			if (field.FieldType != targetType)
			{
				Error(gameObj, "Field {0}.{1} is of type {2} not {3} while trying to fix reference:\n{4}", type.Name, fieldName, field.FieldType.Name, targetType.Name, assetReference);
				continue;
			}
			Info("Setting {0} on {1} to {2}", fieldName, ValueUtils.ToString(monoBehaviour), ValueUtils.ToString(targetValue));
			field.SetValue(monoBehaviour, targetValue);
			References.RemoveAt(i);
			// Stepping back after the removal keeps the next reference, now at index i, from being
			// skipped.
			i--;
		}
		Depth--;
	}

	private void FixRemainingReferences()
	{
		Info(Model, "Fixing remaining references:");
		Depth++;
		foreach (AssetReference reference in References)
		{
			Info(Model, "{0}:", reference);
			Depth++;
			AssetInfo sourceAsset = reference.SourceAsset;
			Material material;
			switch (sourceAsset.Type)
			{
				case "Material":
					// Material-sourced references resolve only against materials met on renderers
					// during the hierarchy walk.
					if (!Materials.TryGetValue(sourceAsset.Name, out material) || material == null)
					{
						Error(Model, "Bundle {0} contains an external reference from a source asset that's unreferenced by the prefab:\n{1}", Name.Quote(), reference);
					}
					else
					{
						FixMaterialProperty(material, reference.SourceField, reference.TargetAsset);
					}
					break;
				case "GameObject":
					// Any GameObject-sourced reference still here matched no renderer slot or
					// MonoBehaviour field.
					Error(Model, "Bundle {0} has an external reference from {1} to {2} which wasn't applied at:\n{3}", Name.Quote(), reference.SourceAsset, reference.TargetAsset, reference.SourceField.QuoteJoin(" → "));
					break;
				default:
					Error(Model, "Bundle {0} contains an external reference from unexpected source asset {1}", Name.Quote(), sourceAsset);
					break;
			}
			Depth--;
		}
		Depth--;
	}

	private void FixMaterialProperty(Material material, List<string> sourceField, AssetInfo targetAsset)
	{
		Debug.Assert(sourceField.Count == 1, "oops!");
		Debug.Assert(sourceField[0].StartsWith("Texture:"), "oops!");
		Debug.Assert(targetAsset.Type == "Texture2D", "oops!");
		// A source field "Texture:_MainTex" yields property "_MainTex"; the asserts expect exactly
		// one such element and a Texture2D target.
		string propertyName = sourceField[0].Split(new char[1] { ':' }, 2, StringSplitOptions.None)[1];
		string textureName = targetAsset.Name;
		Texture2D texture = CommonAssets.Texture(textureName);
		if (texture == null)
		{
			Error(Model, "Bundle {0} contains material {1} with texture property\n{2} that references {3}, but that's not in {4}", Name.Quote(), material.name.Quote(), propertyName.Quote(), textureName.Quote(), "cars/models/common_assets".Quote());
			return;
		}
		Info(Model, "Setting texture property {0} on {1} to {2}", propertyName.Quote(), material.ToString(), texture.ToString());
		material.SetTexture(propertyName, texture);
	}
}
