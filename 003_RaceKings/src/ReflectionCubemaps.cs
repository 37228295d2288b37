/*
 * Picks the one or two ReflectionCubemap objects that affect a world position and computes blend
 * weights for them. Load caches every ReflectionCubemap in the scene and must run first; until it
 * does, or after Free, GetActiveReflections reports none. Each query recomputes InfluenceWeight on
 * the cubemaps that influence the position and keeps the lowest-valued ones. It writes the result
 * into one shared ActiveReflectionCubemaps instance, so every caller gets the same object, and the
 * next query overwrites it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ReflectionCubemaps
{
    private static ReflectionCubemap[] AllCubemaps;
    private static List<ReflectionCubemap> OverlappingCubemaps = new List<ReflectionCubemap>();
    private static ActiveReflectionCubemaps ActiveCubemaps = new ActiveReflectionCubemaps(0);

    public static void Load()
    {
        AllCubemaps = UnityEngine.Object.FindObjectsOfType<ReflectionCubemap>();
    }
    
    public static void Free()
    {
        AllCubemaps = null;
        OverlappingCubemaps.Clear();

        for (int i = 0; i < ActiveCubemaps.Cubemaps.Length; ++i)
        {
            ActiveCubemaps.Cubemaps[i] = null;
        }
    }

    public static ActiveReflectionCubemaps GetActiveReflections(Vector3 pos)
    {
        if (AllCubemaps == null || AllCubemaps.Length == 0)
        {
            ActiveCubemaps.Count = 0;
            ActiveCubemaps.Weights[0] = 0;
            ActiveCubemaps.Cubemaps[0] = null;
            ActiveCubemaps.Weights[1] = 0;
            ActiveCubemaps.Cubemaps[1] = null;

            return ActiveCubemaps;
        }

        GetCubemaps(pos);

        return ActiveCubemaps;
    }

    private static void GetCubemaps(Vector3 pos)
    {
        OverlappingCubemaps.Clear();

        for (int i = 0; i < AllCubemaps.Length; ++i)
        {
            if (AllCubemaps[i].Influences(pos))
            {
                AllCubemaps[i].CalcInfluenceWeight(pos);
                OverlappingCubemaps.Add(AllCubemaps[i]);
            }
        }

        // Sorting is ascending, so the cubemaps with the smallest InfluenceWeight are kept and
        // count as the strongest.
        OverlappingCubemaps.Sort((ReflectionCubemap a, ReflectionCubemap b) => a.InfluenceWeight.CompareTo(b.InfluenceWeight));

        // With blending on, two cubemaps are allowed; otherwise only the single lowest one
        // survives the trim below.
        int maxCubemapInfluences = ShaderLods.ReflectionCubemapBlending ? 2 : 1;
        if (OverlappingCubemaps.Count > maxCubemapInfluences)
            OverlappingCubemaps.RemoveRange(maxCubemapInfluences, OverlappingCubemaps.Count - maxCubemapInfluences);

        ActiveCubemaps.Count = OverlappingCubemaps.Count;
        if (ActiveCubemaps.Count == 0)
        {
            ActiveCubemaps.Weights[0] = 0;
            ActiveCubemaps.Cubemaps[0] = null;
            ActiveCubemaps.Weights[1] = 0;
            ActiveCubemaps.Cubemaps[1] = null;
            return;
        }

        // A leading weight of zero or less gives that cubemap the whole blend and drops the
        // second.
        if (ActiveCubemaps.Count == 1 || OverlappingCubemaps[0].InfluenceWeight <= 0)
        {
            ActiveCubemaps.Count = 1;
            ActiveCubemaps.Weights[0] = 1;
            ActiveCubemaps.Cubemaps[0] = OverlappingCubemaps[0];
            ActiveCubemaps.Weights[1] = 0;
            ActiveCubemaps.Cubemaps[1] = null;
            return;
        }

        // Calc weights
        float totalDist = 0;
        float totalWeight = 0;
        for (int i = 0; i < ActiveCubemaps.Count; ++i)
        {
            ActiveCubemaps.Cubemaps[i] = OverlappingCubemaps[i];
            totalDist += OverlappingCubemaps[i].InfluenceWeight;
            totalWeight += 1.0f - OverlappingCubemaps[i].InfluenceWeight;
        }

        // Each weight multiplies two factors that both favour the lower InfluenceWeight, then the
        // weights are normalised to sum to 1. E.g. for 0.2 and 0.6, totalDist is 0.8 and
        // totalWeight 1.2; the raw weights are 0.75*0.667=0.5 and 0.25*0.333=0.083, normalised to
        // 0.857 and 0.143.
        float totalOutWeight = 0;
        for (int i = 0; i < ActiveCubemaps.Count; ++i)
        {
            ActiveCubemaps.Weights[i] = (1f - OverlappingCubemaps[i].InfluenceWeight / totalDist) / (ActiveCubemaps.Count - 1);
            ActiveCubemaps.Weights[i] *= (1f - OverlappingCubemaps[i].InfluenceWeight) / totalWeight;
            totalOutWeight += ActiveCubemaps.Weights[i];
        }

        // Guards the division below for when every raw weight comes out zero.
        if (totalOutWeight == 0f)
            totalOutWeight = 1f;

        for (int i = 0; i < ActiveCubemaps.Count; ++i)
        {
            ActiveCubemaps.Weights[i] /= totalOutWeight;
        }
    }
}
