/*
 * Serializable description of one spline sign, copied into a SplineSign by Initialise. Diff walks
 * this type's public fields by reflection and returns one ChangedField for each field whose value
 * differs in the other config.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

[Serializable]
public class SplineSignConfig
{
    // public to be almost Inspector-friendly
    public string Name = "Spline Sign";
    public SplineSignType Type;
    public string ImageName;
    public Vector3 Position;
    public Vector3 Rotation;
    /// <summary>
    /// Defaults to a 6 by 3 rect and a window one segment long.
    /// </summary>
    public Vector2 Size = new Vector2(6, 3);
    public int TriggerControlPoint;
    public float TriggerLocalF;
    public float Duration = 1;

    public List<ChangedField> Diff(SplineSignConfig other)
    {
        var list = new List<ChangedField>();
        var type = GetType();
        // GetFields with no flags returns the public fields, so any public field added later is
        // compared automatically.
        foreach (var field in type.GetFields())
        {
            var mine = field.GetValue(this);
            var theirs = field.GetValue(other);
            if (!mine.EqualValue(field.FieldType, theirs))
            {
                list.Add(new ChangedField
                {
                    Name = field.Name,
                    Description = "changed from {1} to {2}".Args(field.Name, ValueUtils.ToString(mine), ValueUtils.ToString(theirs))
                });
            }
        }
        return list;
    }
}
