/*
 * Builds a per-car reflection probe. Create spawns a dedicated GameObject holding this component,
 * and Init ties it to the car's visual body. When cubemaps are requested, a 256-pixel cubemap is
 * published as the global shader texture "_CubeMap", and a camera that sees only the reflection
 * layer re-renders it from above the body every frame.
 */
using UnityEngine;

public class CarReflectionMap : MonoBehaviour
{
    private Transform VisualCarTransform;
    private Vector3 VisualCarRenderOffset = new Vector3(0f, 1f, 0f);
    public Cubemap Cubemap;
    private Camera CubemapCamera;

    public static void Create(CarController car, bool useCubeMaps)
    {
        var go = new GameObject("CarReflectionMap");
        var cr = go.AddComponent<CarReflectionMap>();
        cr.Init(car, useCubeMaps);
    }

    private void Init(CarController car, bool useCubeMaps)
    {
        VisualCarTransform = car.Visuals.VisualBodyTransform;
        if (useCubeMaps)
            InitCubemap();
    }

    private void InitCubemap()
    {
        Cubemap = new Cubemap(256, TextureFormat.ARGB32, false);
        Cubemap.name = "CarReflectionMap.Cubemap";
        // Texture.anisotropicFiltering is a static, project-wide setting, so this turns
        // anisotropic filtering off for every texture, not just this cubemap.
        Texture.anisotropicFiltering = AnisotropicFiltering.Disable;
        Shader.SetGlobalTexture("_CubeMap", Cubemap);

        CubemapCamera = gameObject.AddComponent<Camera>();
        // Left disabled so it never renders on its own; its only output comes from RenderToCubemap
        // in Update.
        CubemapCamera.enabled = false;
        CubemapCamera.cullingMask = 1 << LayerMask.NameToLayer(ReflectionCubemap.ReflectionLayer);
        CubemapCamera.clearFlags = CameraClearFlags.SolidColor;
        CubemapCamera.backgroundColor = Color.black;
        CubemapCamera.nearClipPlane = 0.3f;
        CubemapCamera.farClipPlane = 500f;
    }

    private void Update()
    {
        // Cubemap stays null when Init ran with useCubeMaps false, so such instances skip
        // rendering entirely.
        if (Cubemap != null)
        {
            // TransformPoint applies the body's rotation, so the probe sits one local unit above
            // the body's origin even when the car tilts.
            var cubemapOffset = VisualCarTransform.TransformPoint(VisualCarRenderOffset);
            transform.position = cubemapOffset;
            CubemapCamera.RenderToCubemap(Cubemap);
        }
    }
}
