/*
 * Material helpers that read float shader properties as bool or enum, and store a GUID as eight
 * integer properties named name_1 to name_8, four hex digits each.
 */
using UnityEngine;
using System.Globalization;

public static class MaterialExtensions
{
    public const string EmptyGuid = "00000000000000000000000000000000";

    public static bool FloatAsBool(this Material material, string paramName)
    {
        return material.GetFloat(paramName) != 0;
    }

    public static TEnum FloatAsEnum<TEnum>(this Material material, string paramName) where TEnum : struct
    {
        return (TEnum)EnumUtils.GetValue<TEnum>((int)material.GetFloat(paramName));
    }

    public static void ClearGuid(this Material mat, string name)
    {
        mat.SetGuid(name, EmptyGuid);
    }
    
    /// <summary>
    /// Hyphens are removed, then each 4-character chunk is parsed as hex, e.g. chunk "1a2b" is
    /// stored as 6699; fewer than 32 hex digits makes Substring throw.
    /// </summary>
    public static void SetGuid(this Material mat, string name, string guid)
    {
        guid = guid.Replace("-", string.Empty);
        for (int i = 0; i < 8; i++)
        {
            var hex = guid.Substring(i * 4, 4);
            var val = int.Parse(hex, NumberStyles.HexNumber | NumberStyles.AllowHexSpecifier);
            mat.SetInt(name + "_" + (i + 1), val);
        }
    }
    
    public static string GetGuid(this Material mat, string name)
    {
        var guid = string.Empty;
        // Returns null if any of the eight properties is missing; otherwise lowercase digits
        // without hyphens, which can differ in form from the string given to SetGuid.
        for (int i = 0; i < 8; i++)
        {
            var propertyName = name + "_" + (i + 1);
            if (!mat.HasProperty(propertyName))
                return null;
            var val = mat.GetInt(propertyName);
            var hex = val.ToString("x4");
            guid += hex;
        }
        return guid;
    }
}
