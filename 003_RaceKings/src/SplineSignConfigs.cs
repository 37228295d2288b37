/*
 * Asset holding a list of sign configs, loaded by SplineSignManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class SplineSignConfigs : ScriptableObject
{
    public List<SplineSignConfig> Signs;

    public SplineSignConfigs(List<SplineSignConfig> signs)
    {
        Signs = signs;
    }
}
