/*
 * Per-track tuning values, grouped as lightmap scale against distance, three LOD distance limits
 * and face-removal parameters. Tracks stores them in a serialisable dictionary keyed by TrackData.
 * Beside it sit the current track and two face-removal cull angles, all hidden from the inspector.
 */
using System;
using UnityEngine;


[Serializable]
public class TrackDataSettings
{
    public LightRig LightRig;

    public float LightmapScaleNearDist = 0;
    public float LightmapScaleFarDist = 50;
    public float LightmapScaleNear = 5;
    public float LightmapScaleFar = 1;
    public float LightmapScaleFalloff = 1;

    public float Lod0MaxDist = 10;
    public float Lod1MaxDist = 50;
    public float Lod2MaxDist = 200;

    public int FaceRemovalTextureSize = 512;
    public int FaceRemovalMinPixels = 1;
    public float FaceRemovalRenderDist = 5.0f;
}

[Serializable]
public class TrackDataSettingsDict : SerializableDictionary<TrackData, TrackDataSettings> {}

public class Tracks : MonoBehaviour
{
    [HideInInspector]
    public TrackData TrackData;
    [HideInInspector]
    public TrackDataSettingsDict TrackDataSettings;

    [HideInInspector]
    public float FaceRemovalHorizontalCullFov = 180f;

    [HideInInspector]
    public float FaceRemovalVerticalCullFov = 90f;
}
