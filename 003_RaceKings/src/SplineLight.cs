/*
 * Evaluates per-position lighting along a spline from SplineLightingNode markers, each referring
 * to up to three SplineLight components. SplineLighting sorts the nodes by spline distance and
 * finds the pair surrounding a query distance. It blends their ambient colour, smoke brightness
 * and three lights, wrapping from the last node back to the first around the loop.
 * GetInterpolatedLight first turns each light into a direction and colour at the query position,
 * and the two results are then blended. SetShaderKeywords separately picks which specular-light
 * shader variant a material uses.
 */
using System;
using UnityEngine;

public class SplineLight : MonoBehaviour
{
    public enum LightType
    {
        Directional,
        Point,
    }

    public LightType Type;
    public Color Color = Color.white;
    public float Intensity = 1;
    public bool Specular = true;
    public float Range = 10;

    void OnDrawGizmos()
    {
        Gizmos.color = Color;
        Gizmos.DrawIcon(transform.position, Type == LightType.Directional ? "directional_light.png" : "point_light.png", true);
    }
}

public class SplineLighting
{
    private SplineLightingNode[] Nodes;

    public SplineLighting()
    {
        // The nodes' Spline field is left as it is, so interpolation only works for nodes whose
        // Spline is already set.
        Nodes = UnityEngine.Object.FindObjectsOfType<SplineLightingNode>();
        Array.Sort(Nodes, (SplineLightingNode a, SplineLightingNode b) => a.Distance.CompareTo(b.Distance));
    }

    public SplineLighting(CurvySpline spline, GameObject trackRoot)
    {
        Nodes = trackRoot.GetComponentsInChildren<SplineLightingNode>();
        Array.Sort(Nodes, (SplineLightingNode a, SplineLightingNode b) => a.Distance.CompareTo(b.Distance));

        // Outside play mode the nodes keep their own Spline references.
        if (Application.isPlaying)
        {
            foreach (var node in Nodes)
                node.Spline = spline;
        }
    }

    public InterpolatedSplineLightingNode GetInterpolatedLighting(float dist, Vector3 pos)
    {
        if (Nodes.Length == 0)
            return InterpolatedSplineLightingNode.Default();

        if (Nodes.Length == 1)
            return GetLighting(Nodes[0], pos);

        // Nodes are sorted, so the first node beyond dist closes the span and the one before it
        // opens it; for i = 0 the previous node is the last one, wrapping across the lap start.
        for (int i = 0; i < Nodes.Length; ++i)
        {
            if (dist < Nodes[i].Distance)
                return InterpolateLighting(Nodes[(i + Nodes.Length - 1) % Nodes.Length], Nodes[i], dist, pos);
        }

        // dist is at or past every node, so the span runs from the last node over the lap end to
        // the first.
        return InterpolateLighting(Nodes[Nodes.Length - 1], Nodes[0], dist, pos);
    }

    public static InterpolatedSplineLightingNode GetLighting(SplineLightingNode node, Vector3 pos)
    {
        return new InterpolatedSplineLightingNode
        {
            AmbientColor = node.AmbientColor,
            Light1 = GetInterpolatedLight(node.Light1, pos),
            Light2 = GetInterpolatedLight(node.Light2, pos),
            Light3 = GetInterpolatedLight(node.Light3, pos),
            SmokeBrightness = node.SmokeBrightness,
        };
    }

    public static InterpolatedSplineLightingNode InterpolateLighting(SplineLightingNode n1, SplineLightingNode n2, float dist, Vector3 pos)
    {
        // Nodes on different or missing splines can't be placed on one loop, so default lighting
        // is returned.
        if (n1.Spline == null || n1.Spline != n2.Spline)
            return InterpolatedSplineLightingNode.Default();

        float d1 = n1.Distance;
        float d2 = n2.Distance;
        // Unwraps a span that crosses the lap start: with length 100, nodes at 90 and 10 and dist
        // 95, d1 becomes -10 and dist -5, giving t = 0.25; dist 5 stays unchanged and gives t =
        // 0.75.
        if (d1 > d2) d1 -= n1.Spline.Length;
        if (dist > d2) dist -= n1.Spline.Length;

        float t = (dist - d1) / (d2 - d1);
        return new InterpolatedSplineLightingNode
        {
            AmbientColor = Color.Lerp(n1.AmbientColor, n2.AmbientColor, t),
            Light1 = InterpolateLight(n1.Light1, n2.Light1, t, pos),
            Light2 = InterpolateLight(n1.Light2, n2.Light2, t, pos),
            Light3 = InterpolateLight(n1.Light3, n2.Light3, t, pos),
            SmokeBrightness = Mathf.Lerp(n1.SmokeBrightness, n2.SmokeBrightness, t),
        };
    }

    public static InterpolatedSplineLight InterpolateLight(SplineLight l1, SplineLight l2, float t, Vector3 pos)
    {
        if (l1 == null && l2 == null)
            return InterpolatedSplineLight.Default();

        // A light present at only one node fades in or out with t instead of blending with
        // nothing.
        if (l1 == null)
        {
            InterpolatedSplineLight light = GetInterpolatedLight(l2, pos);
            light.Color = light.Color * t;
            return light;
        }

        if (l2 == null)
        {
            InterpolatedSplineLight light = GetInterpolatedLight(l1, pos);
            light.Color = light.Color * (1 - t);
            return light;
        }

        if (l1 == l2)
        {
            InterpolatedSplineLight light = GetInterpolatedLight(l1, pos);
            return light;
        }

        InterpolatedSplineLight light1 = GetInterpolatedLight(l1, pos);
        InterpolatedSplineLight light2 = GetInterpolatedLight(l2, pos);
        return InterpolatedSplineLight.Interpolate(light1, light2, t);
    }

    public static InterpolatedSplineLight GetInterpolatedLight(SplineLight light, Vector3 pos)
    {
        if (light == null)
            return InterpolatedSplineLight.Default();

        InterpolatedSplineLight l = new InterpolatedSplineLight();
        if (light.Type == SplineLight.LightType.Point)
        {
            Vector3 lightVec = pos - light.transform.position;
            float lightDistSqrd = Vector3.Dot(lightVec, lightVec);
            float lightDist = Mathf.Sqrt(lightDistSqrd);
            l.Dir = lightVec / lightDist;

            // Falloff is quadratic and reaches zero at Range: range 10 at distance 5 gives
            // (1-0.5)^2 = 0.25, and beyond 10 it clamps to 0.
            float attenuation = Mathf.Clamp01(1 - lightDist / light.Range);
            attenuation *= attenuation;

            l.Color = light.Color * light.Intensity * attenuation;
        }
        else if (light.Type == SplineLight.LightType.Directional)
        {
            l.Dir = light.transform.forward;

            l.Color = light.Color * light.Intensity;
        }
        else
        {
            Debug.LogError("Spline lighting doesn't support light type " + light.Type);
            l = InterpolatedSplineLight.Default();
        }
        // Applied after every branch, including the default used for an unsupported type.
        l.Specular = light.Specular ? 1.0f : 0.0f;

        return l;
    }

    public static void SetShaderKeywords(Material mat, int specLightCount)
    {
        // Enables only the keyword for exactly specLightCount lights and disables the rest, so a
        // count of 0 or above MaxSpecularLights leaves all of them off; e.g. count 2 enables
        // keyword index 1.
        for (int i = 1; i <= ShaderLods.MaxSpecularLights; ++i)
        {
            if (i == specLightCount)
                mat.EnableKeyword(ShaderLods.SpecularLightKeywords[i - 1]);
            else
                mat.DisableKeyword(ShaderLods.SpecularLightKeywords[i - 1]);
        }
    }
}
