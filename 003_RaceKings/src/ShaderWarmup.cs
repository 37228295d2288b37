using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using LODGroup = UnityEngine.LODGroup;
using ShaderVariantCollection = UnityEngine.ShaderVariantCollection;
using Stopwatch = System.Diagnostics.Stopwatch;

// iterate over all materials in current scene and instance them then render them off screen

public static class ShaderWarmup
{
  
    /// <summary>
    /// Set by Init. Warmup draws with it, so Init must run first.
    /// </summary>
    static Mesh Mesh;
    static List<Material> GenericMaterials;
    /// <summary>
    /// Filled by AddVariant and warmed once at the end of Warmup.
    /// </summary>
    static ShaderVariantCollection Variants = new ShaderVariantCollection();


    public static void Init()
    {
        Mesh = CreateMesh();

    }

    public static IEnumerator Warmup()
    {
        /*
            ok, this isn't exactly bullet proof because DrawMesh uses the first pass of a shader.
            there might be other passes in there, and unity will actually strip/ignore it.
        
            so we need a way to either identity first pass unused shaders and convert
            to use first valid pass... or just leave them as they are, but remove them later
            in a shader variant collection.  
        
            there will also be times when renderering the video during gameplay, the materials
            will get material properties set on them (and possibly change their variant permutation)
        */

        // allow some frames to elapse before we start.
        // if we don't, any asynchronous loads of textures/materials will have started after drawing the off screen shader particle variants.
        
        yield return null; // frame 1: async loads of textures/materials will have started in Awake
        yield return null; // frame 2: can get proper loading times for textures/materials (ie any textures needed on first frame of flash plus materials in PopupLoader will be loaded)
        yield return null; // frame 3: all loading will be complete on this frame, also wait a frame so don't affect load times of any flash ui


        List<Material> genericMaterials;
        List<Material> carMaterials;
        GetAllSceneMaterials(out genericMaterials, out carMaterials);

        // render to screen in cam view
        Camera cam = Camera.main;
        if (cam != null)
        {
            Stopwatch sw = Stopwatch.StartNew();

            // One unit in front of the camera, so the draws are inside its view.
            Vector3 pos = cam.transform.position + cam.transform.forward*1.0f;
            Quaternion rot = cam.transform.rotation;

            // for generic shaders, just render them how they are with the pass to use assigned to the materials in the inspector
            for (int i = 0; i < genericMaterials.Count; ++i)
            {
                Graphics.DrawMesh(Mesh, pos, rot, genericMaterials[i], 0, cam);
            }

            // calculate how many variants we need to precache for car shaders
            int numCubemapVariants = ShaderLods.ReflectionCubemapBlending ? 2 : 1;
            for (int iCubemaps = 0; iCubemaps < numCubemapVariants; ++iCubemaps)
            {
                bool cubemapBlend = iCubemaps == 1;

                for (int iSpecLights = 1; iSpecLights <= ShaderLods.NumSpecularLights; ++iSpecLights)
                {
                    for (int i = 0; i < carMaterials.Count; ++i)
                    {
                        Material carMat = carMaterials[i];
                        // These keywords are left on the shared car materials after the loop ends.
                        ActiveReflectionCubemaps.SetShaderKeywords(carMat, cubemapBlend);
                        SplineLighting.SetShaderKeywords(carMat, iSpecLights);
                        
                        Graphics.DrawMesh(Mesh, pos, rot, carMat, 0, cam);
                    }

                    // DrawMesh only queues the draw for this frame, so each keyword set must stay
                    // on the material until the frame renders before the next one is applied.
                    yield return null;
                }
            }
        }
        else // oops
        {
            Debug.LogError(Topic.Graphics, "Fuck!  Shader Warmup didn't run as we have no main camera!");
            Debug.Break();
        }

        // Runs even when there was no camera.
        Variants.WarmUp();
    }

    /// <summary>
    /// An unknown shader is logged and skipped. Duplicate variants are not added twice. A rejected
    /// keyword combination is logged instead of thrown.
    /// </summary>
    public static void AddVariant(string shaderName, string[] keywords, UnityEngine.Rendering.PassType passType)
    {

        Shader s = Shader.Find(shaderName);
        if (s == null)
        {
            Debug.LogError(Topic.Graphics, "Can't find shader '{0}'", shaderName);
            return;
        }

        try
        {
            var variant = new ShaderVariantCollection.ShaderVariant();
            variant.shader = s;
            variant.passType = passType;
            variant.keywords = keywords;

            if(!Variants.Contains(variant))
            {
                Variants.Add(variant);             
            }
        }
        catch (ArgumentException)
        {
            Debug.LogError(Topic.Graphics
                , "Bad shader variant keyword combo for {0}: {1}"
                , s != null ? s.name : "null"
                , keywords == null ? "null" : keywords.Join(" "));
        }
    }

    static void LogVariant(string[] keywords)
    {
        string s = string.Empty;
        foreach(string keyword in keywords)
        {
                s += keyword + " ";
        }
    }


    /// <summary>
    /// A single triangle 0.2 wide and 0.141 high, facing +Z.
    /// </summary>
    static Mesh CreateMesh()
    {
        // Default unity billboard just requires mesh with 3 vertices and uvs, it does the billboarding in the shader
        var vertices = new Vector3[3];
        vertices[0] = new Vector3(-0.1f, 0, 0);
        vertices[1] = new Vector3(0, 0.141f, 0);
        vertices[2] = new Vector3(0.1f, 0, 0);

        var normals = new Vector3[3];
        normals[0] = new Vector3(0, 0, 1);
        normals[1] = new Vector3(0, 0, 1);
        normals[2] = new Vector3(0, 0, 1);

        var uvs = new Vector2[3];
        uvs[0] = new Vector2(0, 0);
        uvs[1] = new Vector2(1, 0);
        uvs[2] = new Vector2(1, 1);

        var tri = new int[3];
        tri[0] = 0;
        tri[1] = 1;
        tri[2] = 2;

        // Construct the mesh
        Mesh mesh = new Mesh();
        mesh.name = "ShaderWarmup";

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.triangles = tri;

        return mesh;
    }

    static void GetAllSceneMaterials(out List<Material> genericMaterials, out List<Material> carMaterials)
    {
        var sw = Stopwatch.StartNew();

        var genericMatsHashset = new HashSet<Material>();
        var carMatsHashset = new HashSet<Material>();

        // FindObjectsOfTypeAll also returns inactive objects. The hash sets collapse materials
        // shared between renderers.
        Renderer[] renderersInScene = Resources.FindObjectsOfTypeAll<Renderer>();
        foreach (Renderer r in renderersInScene)
        {
            if (r != null)
            {
                foreach(var mat in r.sharedMaterials)
                {
                    if(mat != null && mat.shader != null)
                    {
                        // Exact shader names. Only these materials get the keyword permutations in
                        // Warmup.
                        if (mat.shader.name == "Drift/Car Paint" || mat.shader.name == "Drift/Car Detail")
                        {
                            carMatsHashset.Add(mat);
                        }
                        else
                        {
                            // Particle Shaders on Emitters?
                            genericMatsHashset.Add(mat);
                        }

                    }
                }
            }
        }

        // Renderers attached to Canvas only (materials assigned to this)
        CanvasRenderer[] canvasesInScene = Resources.FindObjectsOfTypeAll<CanvasRenderer>();
        foreach (CanvasRenderer r in canvasesInScene)
        {
            if (r != null)
            {
                for (int i = 0; i < r.materialCount; ++i)
                {
                    Material mat = r.GetMaterial(i);
                    if (mat != null && mat.shader != null)
                    {
                        genericMatsHashset.Add(mat);
                    }
                }
            }
        }

        genericMaterials = genericMatsHashset.ToList();
        carMaterials = carMatsHashset.ToList();
    }

}
