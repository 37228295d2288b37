using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adjustable performance test to tweak GPU fillrate.
/// </summary>
public class PerfTest : MonoBehaviour
{
	// Menu panel transform
	[SerializeField] RectTransform UI;
	// Shader choice buttons
	[SerializeField] RectTransform Buttons;
	// Total quad count display
	[SerializeField] Text Quads;
	
	/// <summary>
	/// Quads wide (along X).
	/// </summary>
	int X;
	
	/// <summary>
	/// Quads high (along Y).
	/// </summary>
	int Y;
	
	/// <summary>
	/// Planes deep (along Z).
	/// </summary>
	int Z;
	
	/// <summary>
	/// Number of materials to cycle between.
	/// </summary>
	int MaterialCount;
	
	/// <summary>
	/// Count to next material switch.
	/// </summary>
	int Stride;
	
	/// <summary>
	/// Texture size (log2).
	/// </summary>
	int TextureSize;
	
	/// <summary>
	/// Have we loaded our prefabs?
	/// </summary>
	bool Created;
	
	/// <summary>
	/// Container for all quad geometry.
	/// </summary>
	Transform Geometry;
	
	/// <summary>
	/// Textures created by MakeTextures().
	/// </summary>
	List<Texture2D> Textures;
	
	/// <summary>
	/// Shader currently being used.
	/// </summary>
	PerfTestShader CurrentShader;
	
	/// <summary>
	/// Materials created by the MakeMaterials().
	/// </summary>
	List<Material> Materials;
	
	/// <summary>
	/// How many quads we've created.
	/// </summary>
	int QuadCount;
	
	/// <summary>
	/// Pool of quads we've turned off.
	/// </summary>
	Transform QuadPool;
	
	void Awake()
	{
		// Unlock the framerate and disable vSync
		Application.targetFrameRate = -1;
		// vSync must be off as well; otherwise targetFrameRate is ignored and the frame rate stays
		// capped at the display refresh.
		QualitySettings.vSyncCount = 0;
		
		// Create controls for width, height, and depth from 1-32
		IntegerSlider.Create(UI, -450, "X", 1, 32, (int value) => SetInteger(out X, value));
		// Each slider change rebuilds everything through Initialise. Until Created is set, these
		// callbacks only store the value.
		IntegerSlider.Create(UI, -350, "Y", 1, 32, (int value) => SetInteger(out Y, value));
		IntegerSlider.Create(UI, -250, "Z", 1, 32, (int value) => SetInteger(out Z, value));
		// Control for number of textures to cycle from 1-32
		IntegerSlider.Create(UI, -150, "Materials", 1, 32, (int value) => SetInteger(out MaterialCount, value));
		// Control for how many consecutive quads to have with each material from 1-32
		IntegerSlider.Create(UI, -50, "Stride", 1, 32, (int value) => SetInteger(out Stride, value));
		// Texture sizes from 1 to 2048
		IntegerSlider.Create(UI, 50, "Tex Size", 0, 11, (int value) => SetInteger(out TextureSize, value),
			(int value) => (1 << (value & 31)).ToString("N0"));
		
		// Chose shader
		EnumChoice.Create<PerfTestShader>(Buttons, UI, 0, "Shader", SetShader);
		
		// Set only after every control exists, so the first build sees all the values.
		Created = true;
		Initialise();
		
		// persistentDataPath is writable on device, unlike the install directory.
		Profiler.logFile = System.IO.Path.Combine(Application.persistentDataPath, "PerfTest.log");
		Profiler.enabled = true;
	}
	
	/// <summary>
	/// Callback for integer value change.
	/// </summary>
	void SetInteger(out int integer, int value)
	{
		integer = value;
		Initialise();
	}
	
	/// <summary>
	/// Callback for changing shader.
	/// </summary>
	void SetShader(int index)
	{
		// The choice is stored even before creation, so MakeMaterials picks it up later.
		CurrentShader = (PerfTestShader) index;
		
		// If we've not created our prefabs yet just ignore this for now
		if (!Created)
			return;
		
		// Search the shader by name
		Shader shader = Shader.Find(string.Format("PerfTest/{0}", CurrentShader));
		
		// Assign it to all materials
		foreach (Material material in Materials)
			material.shader = shader;
	}
	
	/// <summary>
	/// Create/update our materials and geometry.
	/// </summary>
	void Initialise()
	{
		// If we've not created our prefabs yet just ignore this for now
		if (!Created)
			return;
		
		MakeTextures();
		MakeMaterials();
		MakeGeometry();
		
		// Force a full GC collect so that alloc'ed memory counters are updated in the debug menu
		System.GC.Collect();
	}
	
	/// <summary>
	/// Create flat colour test textures.
	/// </summary>
	void MakeTextures()
	{
		// If the texture count is unchanged and they're at the right size then we're all good!
		if (Textures != null)
		{
			// Only the first texture's width is checked. Example: TextureSize 8 gives 256.
			int size = 1 << TextureSize;
			
			if (Textures.Count == MaterialCount && Textures[0].width == size)
				return;
			
			// Otherwise, destroy the existing texutres so we can rebuild them
			foreach (Texture2D texture in Textures)
				Destroy(texture);
		}
		
		Textures = new List<Texture2D>();
		
		// Hues are spaced evenly around the wheel: 4 materials give 0, 0.25, 0.5 and 0.75.
		float step = 1f / MaterialCount;
		
		for (float hue = 0f; hue < 1f; hue += step)
		{
			Color colour = ColourUtils.HsvToRgb(hue, 1f, 0.5f);
			int textureSize = 1 << TextureSize;
			Texture2D texture = CreateTexture.Plain(textureSize, textureSize, colour);
			Textures.Add(texture);
		}
	}
	
	/// <summary>
	/// Create materials for our textures.
	/// </summary>
	void MakeMaterials()
	{
		// Destroy any existing materials
		if (Materials != null)
		{
			// Materials are always rebuilt because the texture list may have been replaced.
			foreach (Material material in Materials)
				Destroy(material);
		}
		
		// Get the current shader
		Shader shader = Shader.Find(string.Format("PerfTest/{0}", CurrentShader));
		
		// Create a material for each texture
		Materials = new List<Material>();
		
		foreach (Texture2D texture in Textures)
		{
			Material material = new Material(shader);
			// "MainTexture" must match the texture property name in the PerfTest shaders.
			material.SetTexture("MainTexture", texture);
			Materials.Add(material);
		}
	}
	
	/// <summary>
	/// Create quad geometry.
	/// </summary>
	void MakeGeometry()
	{
		// First time we set this up! Create our local mesh and namespace containers
		if (Geometry == null)
		{
			Geometry = new GameObject("Geometry").transform;
			Geometry.SetParent(transform);
			GameObject quadPoolObject = new GameObject("QuadPool");
			// The pool object is inactive, so pooled quads are not rendered.
			quadPoolObject.SetActive(false);
			QuadPool = quadPoolObject.transform;
			QuadPool.SetParent(transform);
		}
		else
		{
			// If we're recreating, move all current quads back in to the pool
			ReapQuads();
		}
		
		// Use the bounds of the current camera view
		Camera camera = Camera.main;
		// Camera.main must exist; a null camera would throw here.
		Transform cameraTransform = camera.transform;
		
		// Each quad has its own mesh so it can be instanced separately
		int index = 0;
	
		// Loop backwards for correct transparency!
		for (int z = Z - 1; z >= 0; z--)
		{
			// Wedge in a parent group for each Z so that we can mouse over groups in the editor
			Transform plane = new GameObject(string.Format("Plane {0}", z)).transform;
			plane.SetParent(Geometry);
			
			// Calculate the corners of the poperly expanded view frustum at this plane's depth
			int depth = 10 + z;
			// Planes start 10 units in front of the camera and sit one unit apart.
			Vector3 origin = cameraTransform.position + cameraTransform.forward * depth;
			float fovRad = camera.fieldOfView * Mathf.Deg2Rad;
			// Half the frustum height at this depth: a 60° FOV at depth 10 gives tan(30°)·10 ≈
			// 5.77. The width is scaled by the screen aspect.
			float halfHeight = Mathf.Tan(fovRad / 2f) * depth;
			float halfWidth = (halfHeight * Screen.width) / Screen.height;
			// Offsetting by minus right and minus up gives the lower-left corner of the view.
			// Quads grow right and up from there.
			Vector3 topLeft = origin - halfWidth * cameraTransform.right - halfHeight * cameraTransform.up;
			
			// Create each row of width quads
			Vector3 width = halfWidth * 2f / X * cameraTransform.right;
			Vector3 height = halfHeight * 2f / Y * cameraTransform.up;
			
			for (int y = 0; y < Y; y++)
			{
				for (int x = 0; x < X; x++)
				{
					// Select the material based on our stride setting
					int materialIndex = (index / Stride) % MaterialCount;
					Material material = Materials[materialIndex];
					
					// Get a mesh filter on a quad GameObject
					MeshFilter meshFilter = GetQuad(material);
					meshFilter.name = string.Format("Quad {0}, {1}", x, y);
					meshFilter.transform.SetParent(plane);
					
					// Set the origin of the quad
					Vector3 bottomLeft = topLeft + x * width + y * height;
					SetMeshData(meshFilter.mesh, bottomLeft, width, height);
					
					index++;
				}
			}
		}
		
		// Shows quads wanted against quads ever created. Pooled quads are reused and never
		// destroyed, so the second number only grows.
		Quads.text = string.Format("{0:N0}/{1:N0}", X*Y*Z, QuadCount);
	}
	
	/// <summary>
	/// Reclaim geometry from any existing quads back to the pool.
	/// </summary>
	void ReapQuads()
	{
		foreach (Transform plane in Geometry)
		{
			// Reparenting removes the child from the plane, so taking child 0 repeatedly empties
			// it. Destroy is deferred, so the enumeration over Geometry stays intact.
			while (plane.childCount > 0)
				plane.GetChild(0).SetParent(QuadPool);
			
			Destroy(plane.gameObject);
		}
	}
	
	/// <summary>
	/// Get a quad from the pool, or create a new one on demand.
	/// </summary>
	MeshFilter GetQuad(Material material)
	{
		// Reuse a pooled quad if we have one
		if (QuadPool.childCount > 0)
		{
			Transform quad = QuadPool.GetChild(0);
			MeshRenderer reusedRenderer = quad.GetComponent<MeshRenderer>();
			// A reused quad keeps its old mesh; the caller overwrites the vertex data.
			reusedRenderer.sharedMaterial = material;
			return quad.GetComponent<MeshFilter>();
		}
		
		QuadCount++;
		
		// Create a mesh for the plane
		GameObject quadObject = new GameObject();
		MeshFilter meshFilter = quadObject.AddComponent<MeshFilter>();
		// Each quad owns its own mesh, so SetMeshData can change one quad without affecting the
		// others.
		meshFilter.mesh = MakeMesh();
		
		// Attach a mesh renderer with our material
		MeshRenderer meshRenderer = quadObject.AddComponent<MeshRenderer>();
		meshRenderer.sharedMaterial = material;
		
		return meshFilter;
	}
	
	/// <summary>
	/// Create an empty mesh.
	/// </summary>
	Mesh MakeMesh()
	{
		// Our final mesh, initialised with zero'ed arrays
		Mesh mesh = new Mesh
		{
			vertices = new Vector3[4],
			uv = new Vector2[4],
			triangles = new int[6],
			colors = new Color[4]
		};
		
		return mesh;
	}
	
	/// <summary>
	/// Given a mesh, initialise vertices, UVs and triangle indices from an origin point and two direction vectors to expand, forming a quad.
	/// </summary>
	void SetMeshData(Mesh mesh, Vector3 bottomLeft, Vector3 width, Vector3 height)
	{
		// Vertices
		Vector3[] vertices = mesh.vertices;
		// This vertex order matches the triangles 0-1-2 and 3-2-1 set below.
		vertices[0] = bottomLeft;
		vertices[1] = bottomLeft + height;
		vertices[2] = bottomLeft + width;
		vertices[3] = bottomLeft + height + width;
		// Mesh arrays are returned as copies, so each edited array must be assigned back.
		mesh.vertices = vertices;
		
		// UVs
		Vector2[] uv = mesh.uv;
		uv[0] = new Vector2(0f, 0f);
		uv[1] = new Vector2(1f, 0f);
		uv[2] = new Vector2(0f, 1f);
		uv[3] = new Vector2(1f, 1f);
		mesh.uv = uv;
		
		// Triangles
		int[] triangles = mesh.triangles;
		triangles[0] = 0;
		triangles[1] = 1;
		triangles[2] = 2;
		triangles[3] = 3;
		triangles[4] = 2;
		triangles[5] = 1;
		mesh.triangles = triangles;
	}
}
