/*
 * Stores the catalogue of paint and decal options as a Unity asset: decal finishes, paint
 * finishes, named groups of paint colours, and plain colours. Every entry type is serializable, so
 * the lists can be edited and saved in the asset. Each entry type has a field-by-field CompareTo.
 * The paint, paint-colour and plain-colour entries also have Copy, which makes a memberwise clone.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class CarPaintLibrary : ScriptableObject
{
    public enum eBodyMaterial
    {
        METALLIC,
        GLOSS,
        CARBON_FIBRE
    }

    [Serializable]
    public class DecalMaterialProperties : IComparable
    {
        public string Name = "None";
        public float Roughness = 0.1f;
        public float Metalness = 0.0f;

        public DecalMaterialProperties(string name, float roughness, float metalness)
        {
            Name = name;
            Roughness = roughness;
            Metalness = metalness;
        }

        /// <summary>
        /// Null or an object of another type returns -1, so this entry sorts before it. Otherwise
        /// the fields are compared in order: Name, then Roughness, then Metalness. Each comparison
        /// puts the other object's value against this one's, so a sort that uses it orders
        /// descending. For example, with this = "Gloss" and o = "Matte", "Matte".CompareTo("Gloss")
        /// is positive, so "Gloss" sorts after "Matte".
        /// </summary>
        public int CompareTo(object o)
        {
            DecalMaterialProperties dmp = o as DecalMaterialProperties;

            if (dmp == null)
            {
                return -1;
            }
            else
            {
                if (dmp.Name != Name)
                {
                    // string.CompareTo uses the current culture's rules, so the order of names can
                    // differ between locales.
                    return dmp.Name.CompareTo(Name);
                }
                if (dmp.Roughness != Roughness)
                {
                    return dmp.Roughness.CompareTo(Roughness);
                }
                if (dmp.Metalness != Metalness)
                {
                    return dmp.Metalness.CompareTo(Metalness);
                }

                return 0;
            }
        }
    }

    [Serializable]
    public class PaintMaterialProperties : IComparable
    {
        public string Name = "None";
        public eBodyMaterial BodyMaterial;
        public float PaintRoughness = 0.94f;
        public float ClearCoatRoughness = 0.142f;
        public float ClearCoatReflectionRoughness = 0.04f;

        public PaintMaterialProperties() 
        { 
        }

        /// <summary>
        /// This follows the same rules as the decal comparer: null or another type gives -1, and
        /// each field is compared as the other object's value against this one's.
        /// </summary>
        public int CompareTo(object o)
        {
            PaintMaterialProperties pmp = o as PaintMaterialProperties;

            if (pmp == null)
            {
                return -1;
            }
            else
            {
                if (pmp.Name != Name)
                {
                    return pmp.Name.CompareTo(Name);
                }
                if (pmp.BodyMaterial != BodyMaterial)
                {
                    // The enum values are ordered by hash code; for an int-based enum that follows
                    // the underlying values, METALLIC 0, GLOSS 1 and CARBON_FIBRE 2.
                    return pmp.BodyMaterial.GetHashCode().CompareTo(BodyMaterial.GetHashCode());
                }
                if (pmp.PaintRoughness != PaintRoughness)
                {
                    return pmp.PaintRoughness.CompareTo(PaintRoughness);
                }
                if (pmp.ClearCoatRoughness != ClearCoatRoughness)
                {
                    return pmp.ClearCoatRoughness.CompareTo(ClearCoatRoughness);
                }
                if (pmp.ClearCoatReflectionRoughness != ClearCoatReflectionRoughness)
                {
                    return pmp.ClearCoatReflectionRoughness.CompareTo(ClearCoatReflectionRoughness);
                }

                return 0;
            }
        }

        /// <summary>
        /// MemberwiseClone copies every field. The fields here are a string, an enum and floats, so
        /// editing the copy leaves the original unchanged.
        /// </summary>
        public PaintMaterialProperties Copy() { return (PaintMaterialProperties)this.MemberwiseClone(); }
    }

    [Serializable]
    public class PaintColorProperties : IComparable
    {
        public string Name = "None";
        /// <summary>
        /// These are the default paint colours a new entry starts with, before any values are
        /// loaded from the asset.
        /// </summary>
        public Color PaintDiffuseColorF0 = new Color(1.0f, 0.600000024f, 0.0f, 1.0f);
        public Color PaintDiffuseColorF90 = new Color(1.0f, 0.0f, 0.0f, 1.0f);
        public float PaintDiffuseFresnelPower = 0.25f;
        public Color PaintSpecColorF0 = new Color(0.75f, 0.449999988f, 0.0f, 1.0f);
        public Color PaintSpecColorF90 = new Color(0.75f, 0.0f, 0.0f, 1.0f);
        public float PaintSpecFresnelPower = 0.25f;
        public float FlakeNoiseScale = 10f;
        public float NormalMapScale = 0.006f;
        public Color ClearCoatSpecColor = new Color(0.100000001f, 0.100000001f, 0.100000001f, 1f);

        public PaintColorProperties()
        {
        }

        public int CompareTo(object o)
        {
            PaintColorProperties pcp = o as PaintColorProperties;

            if (pcp == null)
            {
                return -1;
            }
            else
            {
                if (pcp.Name != Name)
                {
                    return pcp.Name.CompareTo(Name);
                }
                // Unity's Color equality allows tiny differences, so near-identical colours count
                // as equal. Colours that differ are ordered by GetHashCode. That order is
                // consistent, but it has nothing to do with hue or brightness.
                if (pcp.PaintDiffuseColorF0 != PaintDiffuseColorF0)
                {
                    return pcp.PaintDiffuseColorF0.GetHashCode().CompareTo(PaintDiffuseColorF0.GetHashCode());
                }
                if (pcp.PaintDiffuseColorF90 != PaintDiffuseColorF90)
                {
                    return pcp.PaintDiffuseColorF90.GetHashCode().CompareTo(PaintDiffuseColorF90.GetHashCode());
                }
                if (pcp.PaintDiffuseFresnelPower != PaintDiffuseFresnelPower)
                {
                    return pcp.PaintDiffuseFresnelPower.CompareTo(PaintDiffuseFresnelPower);
                }
                if (pcp.PaintSpecColorF0 != PaintSpecColorF0)
                {
                    return pcp.PaintSpecColorF0.GetHashCode().CompareTo(PaintSpecColorF0.GetHashCode());
                }
                if (pcp.PaintSpecColorF90 != PaintSpecColorF90)
                {
                    return pcp.PaintSpecColorF90.GetHashCode().CompareTo(PaintSpecColorF90.GetHashCode());
                }
                if (pcp.PaintSpecFresnelPower != PaintSpecFresnelPower)
                {
                    return pcp.PaintSpecFresnelPower.CompareTo(PaintSpecFresnelPower);
                }
                if (pcp.FlakeNoiseScale != FlakeNoiseScale)
                {
                    return pcp.FlakeNoiseScale.CompareTo(FlakeNoiseScale);
                }
                if (pcp.NormalMapScale != NormalMapScale)
                {
                    return pcp.NormalMapScale.CompareTo(NormalMapScale);
                }
                if (pcp.ClearCoatSpecColor != ClearCoatSpecColor)
                {
                    return pcp.ClearCoatSpecColor.GetHashCode().CompareTo(ClearCoatSpecColor.GetHashCode());
                }

                // Zero only when every field matches. This includes the three colour fields, which
                // use the tolerant Color equality.
                return 0;
            }
        }

        /// <summary>
        /// Every field is a Color struct, a float or a string, so the clone can be changed without
        /// touching the library's entry.
        /// </summary>
        public PaintColorProperties Copy() { return (PaintColorProperties)this.MemberwiseClone(); }
    }

    [Serializable]
    public class PaintColorPropertiesGroup
    {
        public string GroupName = string.Empty;
        /// <summary>
        /// The list is created empty, so Colors on a new group is ready for Add without a null
        /// check.
        /// </summary>
        public List<PaintColorProperties>  Colors = new List<PaintColorProperties>();

        public PaintColorPropertiesGroup(string name) { GroupName = name; }
    }

    [Serializable]
    public class ColorProperties : IComparable
    {
        public string Name;
        public Color DiffuseColor;
        public Color SpecColor;
        public float Roughness;

        /// <summary>
        /// A colour built without arguments is named "None", with white diffuse, grey spec and 0.1
        /// roughness.
        /// </summary>
        public ColorProperties()
        {
            Name = "None";
            DiffuseColor = Color.white;
            SpecColor = new Color(0.200000003f, 0.200000003f, 0.200000003f, 1f);
            Roughness = 0.1f;
        }

        public ColorProperties(string name, Color diffuse, Color spec, float roughness)
        {
            Name = name;
            DiffuseColor = diffuse;
            SpecColor = spec;
            Roughness = roughness;
        }

        /// <summary>
        /// This compares Name, then DiffuseColor, then SpecColor, then Roughness, with the same
        /// descending direction and hash-code ordering of colours as the comparers above.
        /// </summary>
        public int CompareTo(object o)
        {
            ColorProperties cp = o as ColorProperties;

            if (cp == null)
            {
                return -1;
            }
            else
            {
                if (cp.Name != Name)
                {
                    return cp.Name.CompareTo(Name);
                }
                if (cp.DiffuseColor != DiffuseColor)
                {
                    return cp.DiffuseColor.GetHashCode().CompareTo(DiffuseColor.GetHashCode());
                }
                if (cp.SpecColor != SpecColor)
                {
                    return cp.SpecColor.GetHashCode().CompareTo(SpecColor.GetHashCode());
                }
                if (cp.Roughness != Roughness)
                {
                    return cp.Roughness.CompareTo(Roughness);
                }

                return 0;
            }
        }

        /// <summary>
        /// The fields are a string, Color structs and a float, so the clone is independent of the
        /// original.
        /// </summary>
        public ColorProperties Copy() { return (ColorProperties)this.MemberwiseClone(); }
    }

    public List<DecalMaterialProperties> DecalFinishes;
    public List<PaintMaterialProperties> Finishes;
    public List<PaintColorPropertiesGroup> ColorGroups;
    public List<ColorProperties> Colors;
}
