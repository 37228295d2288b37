using UnityEngine;

/// <summary>
/// Pooled strip mesh held in a 100-vertex ring buffer. Vertices go in left/right pairs, and each
/// new pair adds two triangles.
/// </summary>
public class SkidMark : MonoBehaviour, IPoolable 
{
	public MeshFilter					MeshFilter;
	
	/// <summary>
	/// 100 vertices allow 98 triangles, hence 294 indices.
	/// </summary>
	private const int					maxBufferSize					=	100;
	[HideInInspector]
	public	bool						Dead							=	false;
	private	bool						dying							=	false; // Flag to indicate that we are waiting for the skid mark to fade out
	
	private	Mesh						mesh;
	private	float						length;
	private float						width;
	private	Vector3[]					vertices;
	private	Vector2[]					uvs;
	private	int[]						indices;
	private	Color[]						colors;
	private	int							vIndex							=	0;
	private	int							uIndex							=	0;
	private	int							iIndex							=	0;
	private float						lifeTime;
	private float						fadeOutDuration;
	private float						timer							=	0.0f;	// Handles the time, used as a countdown timer before we fade out the mesh and a timer while fading out
	private Vector2						startIndices;							// This is used to fade out the skid a bit before it actually disappears
	private Vector2						endIndices;
	public  float						AlphaUpperBound			= 0.6f;

    Material RendererMaterial;
    Renderer Renderer;

	void Awake()
	{
        Renderer = gameObject.GetComponent<MeshRenderer>();
		Renderer.enabled	=	false;
		
		// Renderer.material gives this mark its own material instance, so fading its alpha does
		// not touch other marks.
		RendererMaterial = Renderer.material;

		mesh				=	new Mesh();
		MeshFilter.mesh 	= 	mesh;
		vertices			=	new Vector3[maxBufferSize];
		uvs					=	new Vector2[maxBufferSize];
		indices				=	new int	  [(maxBufferSize - 2) * 3];
		colors				=	new Color [maxBufferSize];
	}

	void Update()
	{
		UpdateLifespanAndFading();
	}
	
	void OnDrawGizmos()
	{
	}

	/// <summary>
	/// Resets everything when the pool hands this mark out again. Material alpha goes back to 1.
	/// </summary>
	public void OnAllocate()
	{
		Dead								= false;
		dying								= false; // Flag to indicate that we are waiting for the skid mark to fade out
		
		lifeTime							= 0.0f;
		fadeOutDuration						= 0.0f;
		timer								= 0.0f;	// Handles the time, used as a countdown timer before we fade out the mesh and a timer while fading out
		startIndices						= Vector2.zero;
		endIndices							= Vector2.zero;

		vIndex								=	0;
		uIndex								=	0;
		iIndex								=	0;

		RendererMaterial.color				= new Color(	1.0f, 
          													1.0f, 
          													1.0f, 
          													1.0f); 

		for (int i = 0; i < maxBufferSize; i++)
		{
			vertices[i]						= Vector3.zero;
		}
		for (int i = 0; i < maxBufferSize; i++)
		{
			uvs	    [i]						= Vector2.zero;
		}
		for (int i = 0; i < maxBufferSize; i++)
		{
			indices [i]						= 0;
		}
		for (int i = 0; i < maxBufferSize; i++)
		{
			colors  [i].a					= 0.0f; 
		}

		mesh.vertices							=	vertices;
		mesh.uv								=	uvs;
		mesh.triangles						=	indices;
		mesh.colors							=	colors;
		
		MeshFilter.mesh 					= 	mesh;
	}

	/// <summary>
	/// Zeroes alpha on the head pair so the end of the trail fades out, and starts the lifetime
	/// countdown.
	/// </summary>
	public void EndSkid()
	{
		dying					=	true;
		colors[(int)endIndices.x].a	=	0.0f;
		colors[(int)endIndices.y].a	=	0.0f;
		mesh.colors				=	colors;
	}

	public void StartMesh(float length, float width, float lifeTime, float fadeOutDuration, Vector3 point, Vector3 forwardDir, Vector3 sideDir, float suspensionDistance)
	{
		this.length						=	length;
		this.width						=	width;
		this.lifeTime					=	lifeTime;
		this.fadeOutDuration			=	fadeOutDuration;

		mesh.Clear();

		// First 4 vertices, "diamond" shape
		Vector3 frontLeft				=	point + forwardDir * length / 2 - sideDir * width / 2;	// Front left					 0___1
		Vector3 frontRight				=	point + forwardDir * length / 2 + sideDir * width / 2;	// Front right					|\ /|
		Vector3 backLeft				=	point - forwardDir * length / 2 - sideDir * width / 2;	// Back left					| / |
		Vector3 backRight				=	point - forwardDir * length / 2 + sideDir * width / 2;	// Back right					|/_\|
                                                                                                    //								2   3

		vertices[0]						=	backLeft;
		vertices[1]						=	backRight;
		vertices[2]						=	frontLeft;
		vertices[3]						=	frontRight;
        vIndex += 4; // We added 4 new vertices to the array, so increase the vertices counter
		

		// Fill in the rest of the skid trail buffer, this is a simple bandage to take care of
		// an odd bug that caused things to flicker some times as the skid marks get meshed. This
		// could happen when the skid was generated within the same frame at the first time. This
		// issue may get fixed later on.
		for (int i = vIndex; i < vertices.Length; i++)
		{
			if ((i % 2) == 0)
			{
				vertices[i]		=	frontLeft;
			}
			else
			{
				vertices[i]		=	frontRight;
			}
		}

		// Uv mapping
		uvs[0] = new Vector2(0.0f, 1.0f);
		uvs[1] = new Vector2(1.0f, 1.0f);
		uvs[2] = new Vector2(0.0f, 0.0f);
		uvs[3] = new Vector2(1.0f, 0.0f);
        uIndex += 4; // We added 4 new vertices/uv/tris to the array, so increase the uv counter

		// Starting mesh, 2 triangles
		indices[0]						=	0;
		indices[1]						=	3;
		indices[2]						=	1;
		indices[3]						=	0;
		indices[4]						=	2;
		indices[5]						=	3;
		iIndex							+=	6;
		
		// Set the start and end indices
		startIndices					=	new Vector2(0, 1);
		// With vIndex at 4 this is (2, 3), the front pair.
		endIndices						=	new Vector2(vIndex - 2, vIndex - 1);

		// The renderer passes 0, so (1 - 0) / 0.6 ≈ 1.67, which clamps to 1.
		float currentStrength			=	(1 - suspensionDistance) / AlphaUpperBound;

		currentStrength					=	Mathf.Clamp01 (currentStrength);

		colors[0].a				*= 0.0f;
		colors[1].a				*= 0.0f;
		colors[2].a				*= currentStrength;
		colors[3].a				*= currentStrength;

		mesh.vertices			=	vertices;
		mesh.uv					=	uvs;
		mesh.triangles			=	indices;
		mesh.colors				=	colors;
		
		Renderer.enabled		=	true;
	}
	
	/// <summary>
	/// Appends a front pair joined to the previous pair. Example: vIndex 4 writes slots 4 and 5,
	/// then adds triangles (2,5,3) and (2,4,5).
	/// </summary>
	public void ContinueMesh(Vector3 point, Vector3 forwardDir, Vector3 sideDir, float suspensionDistance)
	{
		mesh.Clear();

		// Add 2 more vertices, a vert to existing left and right edge of the mesh (2 triangles)
		Vector3 frontLeft					=	point + forwardDir * length / 2 - sideDir * width / 2;	// Front left
		Vector3 frontRight					=	point + forwardDir * length / 2 + sideDir * width / 2;	// Front right

		vertices[vIndex]			=	frontLeft;
		vertices[vIndex + 1]		= 	frontRight;
		vIndex						+=	2;

		// Also add uv mapping for these new verts
		uvs[uIndex]					=	uvs[GetIndex(uIndex - 4)];
		uvs[uIndex + 1]				=	uvs[GetIndex(uIndex + 1 - 4)];
		uIndex						+=	2;

		// Also add the correct indices to use these new verts
		indices[iIndex]				=	GetIndex(vIndex - 4);
		indices[iIndex + 1]			=	GetIndex(vIndex - 1);
		indices[iIndex + 2]			=	GetIndex(vIndex - 3);
		indices[iIndex + 3]			=	GetIndex(vIndex - 4);
		indices[iIndex + 4]			=	GetIndex(vIndex - 2);
		indices[iIndex + 5]			=	GetIndex(vIndex - 1);

		iIndex						+=	6;

		endIndices					=	new Vector2((vIndex - 2) % vertices.Length, (vIndex - 1) % vertices.Length);

		// Once the head has wrapped onto the tail pair, the tail moves up one pair so the oldest
		// pair is the one overwritten.
		if (startIndices.x == endIndices.x && startIndices.y == endIndices.y)
		{
			startIndices.x			=	startIndices.x + 2;
			startIndices.y			=	startIndices.y + 2;
		}

		if (endIndices.x > startIndices.x)
		{
			for (int i = (int)endIndices.x + 2; i < vertices.Length; i++)
			{
				if ((i % 2) == 0)
				{
					vertices[i]		=	frontLeft;
				}
				else
				{
					vertices[i]		=	frontRight;
				}
			}
		}
		
		startIndices.x	=	startIndices.x % colors.Length;
		startIndices.y	=	startIndices.y % colors.Length;

		// Tail pair at alpha 0 and head pair at 1 give fades at both ends through vertex colour
		// interpolation.
		colors[(int)startIndices.x].a	=	0;
		colors[(int)startIndices.y].a	=	0;		

		float currentStrength	=	1.0f;

		colors[(int)endIndices.x].a		=	currentStrength;
		colors[(int)endIndices.y].a		=	currentStrength;

		//Handle overflow
		vIndex					%=	vertices.Length;
		uIndex					%=	uvs.Length;
		iIndex					%=	indices.Length;

		mesh.vertices			=	vertices;
		mesh.uv					=	uvs;
		mesh.triangles			=	indices;
		mesh.colors				=	colors;
	}

	/// <summary>
	/// Wraps offsets into the ring. -2 gives 98 and 101 gives 1.
	/// </summary>
	int GetIndex(int index)
	{
		if (index < 0)
		{
			return maxBufferSize + index;
		}
		else
		{
			return index % maxBufferSize;
		}
	}

	/// <summary>
	/// Runs only after EndSkid. Example with 5 s lifetime and 5 s fade: alpha is 0.5 at 7.5 s, and
	/// at 10 s the mark is Dead and hidden so the renderer frees it.
	/// </summary>
	void UpdateLifespanAndFading()
	{
		if (dying == true)
		{
			timer	+=	Time.deltaTime;

			if (timer >= lifeTime)
			{
				Color temp = RendererMaterial.color;
				temp.a							= 1.0f - (timer - lifeTime) / fadeOutDuration;
                RendererMaterial.color	= temp;

                if (timer - lifeTime >= fadeOutDuration)
				{
					Dead						=	true;
					Renderer.enabled			=	false;
				}
			}
		}
	}
}
