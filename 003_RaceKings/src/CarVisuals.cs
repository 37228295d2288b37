/*
 * Drives everything visible about one car: its body and wheel materials, paint and mesh variants,
 * wheel placement and spin, body lean, lighting, lights, smoke, exhaust flames, light trails and
 * depth proxies. Awake runs a fixed chain: shader property IDs first, then the original materials
 * are found, then cloned per car so edits stay local, then wheel shader values and effects are set
 * up. Once Init has supplied the parameter objects, ApplyVariant picks a LOD and its part meshes,
 * rescans the active materials and writes paint values. Per-frame callers then feed wheel, body,
 * lighting and light state in. Every material swap is recorded on an undo stack that
 * UnDuplicateMaterials replays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Much of the state here depends on Awake having run first. Methods that touch the per-wheel
/// renderer lists or the material copies assume FindOriginalMaterials and DuplicateMaterials have
/// already filled them.
/// </summary>
public class CarVisuals : MonoBehaviour
{
	public string PaintLibraryGroup = "Default";

	/// <summary>
	/// GetDetailShaderType returns one of these from the shader keywords enabled on a detail
	/// material. DuplicateMaterials and ApplyVariant use the result to find light and window
	/// materials.
	/// </summary>
	public enum eShaderType
	{
		DEFAULT = 0,
		TYRE,
		WHEEL,
		BADGE,
		LIGHT,
		LIGHT_GLASS,
		WINDOW,
		CARBON_FIBRE,
		BRAKE_CALIPER
	}

	/// <summary>
	/// Unity draws lower queue values first. Sharp wheel parts draw with the opaque geometry,
	/// blended wheel parts draw at 3000, and badge copies draw at 3001. A badge that is also placed
	/// on the spoke meshes therefore draws after the blended spokes it sits on.
	/// </summary>
	private const int OpaqueWheelRenderQueue = 2030;
	private const int AlphaWheelRenderQueue = 3000;
	private const int BadgeRenderQueue = 3001;

	/// <summary>
	/// UpdateVisualWheels resets this to zero, and UpdateVisualWheelPos then adds one for each
	/// collider that reports a ground hit. The value is in the range 0 to 4 and is only fresh after
	/// that call.
	/// </summary>
	public int NumWheelsOnGround { get; private set; }
	/// <summary>
	/// FindActiveMeshesAndMaterials builds this as the union of the active meshes' own bounds. It
	/// starts from a zero-size box at the origin, so the local origin is always inside it.
	/// GetVisualBodyCentre reads its centre.
	/// </summary>
	public Bounds LocalBodyBounds { get; private set; }

	/// <summary>
	/// Must be assigned before Awake, because the material, mesh, exhaust and light searches all
	/// walk its children. ApplyBodyRollTransform overwrites its local rotation and position on each
	/// call.
	/// </summary>
	public Transform VisualBodyTransform;

	/// <summary>
	/// Rebuilt by FindActiveMeshesAndMaterials from active objects only. CreateDepthProxies merges
	/// these meshes into the body proxy.
	/// </summary>
	private List<Mesh> ActiveBodyMeshes;
	/// <summary>
	/// These start empty and are refilled with the deduplicated paint and detail materials of
	/// active renderers. When materials are duplicated, UpdateLighting lights exactly these, so a
	/// part enabled later gets no lighting until the lists are rebuilt.
	/// </summary>
	private List<Material> ActiveBodyPaintMaterials = new List<Material>();
	private List<Material> ActiveBodyDetailMaterials = new List<Material>();

	public GameObject[] ExhaustPoints;

	public Vector3 TyreSmokeTrailOffset = Vector3.zero;

	/// <summary>
	/// Indexed by the CarWheel constants. UpdateVisualWheels does nothing unless all four entries
	/// are set, and InitTyreSmoke treats a missing rear-left entry as a car with no wheels.
	/// </summary>
	public GameObject[] WheelMeshes = new GameObject[CarWheel.Count];

	/// <summary>
	/// FindOriginalMaterials adds exactly one entry per WheelMeshes slot to each of these lists,
	/// null where that part was not found. The lists can therefore be indexed directly with
	/// CarWheel constants.
	/// </summary>
	private List<MeshRenderer> WheelMeshRenderers;
	private List<MeshRenderer> WheelSpokeMeshRenderers;
	private List<MeshRenderer> WheelSpokeBlurredMeshRenderers;
	private List<MeshRenderer> BrakeCaliperMeshRenderers;
	private List<MeshRenderer> AxleMeshRenderers;

	/// <summary>
	/// Holds each wheel's accumulated spin in degrees. The % in UpdateVisualWheelRot keeps it
	/// strictly between -360 and 360, and reverse spin keeps a negative sign.
	/// </summary>
	private float[] CurrentWheelRotations = new float[ 4 ];
	/// <summary>
	/// Last world position of each wheel renderer. It is read and written only when a caller passes
	/// the -1 speed, so that speed can be derived from movement.
	/// </summary>
	private Vector3[] CurrentWheelPositions = new Vector3[ 4 ];

	// CUSTOMISATION MODIFICATIONS:

	// When there are multiple possible mesh variants for a given mesh part, by default the first specified variant will be used.
	// To specify an alternate, the variant object must be added to one of the below Lod*MeshVariants structures, and the corresponding
	// variant mesh name must be specified in the corresponding Vehicle asset. (Note, though, that there may still be a 'Parent' 3D object
	// in the visibility/hierarchy tree that must be enabled manually on game start, e.g. GameObject.SetActive(true), for the variant to show.

	[System.Serializable]
	public class LodMeshVariants
	{
		// The object to enable/disable for the LOD level
		public GameObject Parent; 
		public GameObject Generics;
		// These lists below are primarily structured to mirror the Car Creation bodywork options.
		// All lists include GameObjects which parent the variant mesh and its material slots.

		public List<GameObject> Bases;
		public List<GameObject> Badges;
		public List<GameObject> Doors;
		public List<GameObject> WingMirrors;
		public List<GameObject> Skirts;
		public List<GameObject> Boots;
		public List<GameObject> Bonnets;
		public List<GameObject> Roofs;
		public List<GameObject> Spoilers;
		public List<GameObject> FrontBumpers;
		public List<GameObject> RearBumpers;
		public List<GameObject> FrontWings;
		public List<GameObject> RearWings;
	}

	/// <summary>
	/// ApplyMeshVariants turns exactly one of these three Parent objects on (if set) and picks part
	/// variants only inside that one.
	/// </summary>
	public LodMeshVariants Lod0MeshVariants;
	public LodMeshVariants Lod1MeshVariants;
	public LodMeshVariants Lod2MeshVariants;

	// Material stuff
	private Material OriginalPaintMaterial;
	/// <summary>
	/// Found by material name on the wheel meshes. DuplicateMaterials then clones it into separate
	/// front and rear copies for the wheel, spoke and blurred-spoke renderers.
	/// </summary>
	private Material OriginalWheelMaterial;
	private Material OriginalTyreMaterial;
	private Material OriginalBrakeCaliperMaterial;
	/// <summary>
	/// Starts as the unique original detail materials. DuplicateMaterials overwrites each entry in
	/// place with its copy, so afterwards this list holds the copies rather than the originals.
	/// </summary>
	private List<Material> BodyDetailMaterials;
	/// <summary>
	/// Set by FindOriginalMaterials from renderers carrying a LightGlow component. Positive local z
	/// is treated as a brake light and anything else as a head light, and the last renderer found
	/// wins.
	/// </summary>
	private Material OriginalBrakeLightGlowMaterial;
	private Material OriginalHeadLightGlowMaterial;

	// Shader properties

	private int LightAmbientColorPropertyID;
	/// <summary>
	/// All of these IDs are filled by InitShaderProperties. Anything that sets a shader value,
	/// including CreateWheelSpokesMaterialProperties, must run after it.
	/// </summary>
	private int LightDirsPropertyID;
	private int LightColorsPropertyID;
	private int EmissiveMasksPropertyID;
	private int ColorPropertyID;
	private int AOHorizPlanePropertyID;
	private int AOVertPlanePropertyID;
	private int AOPlaneScaleAndOffsetsPropertyID;
	private int WheelBlurPropertyID;
	private int WheelSpokesOpacityPropertyID;
	private int WheelSourceColourBlendPropertyID;
	private int WheelDestColourBlendPropertyID;
	private int WheelSourceAlphaBlendPropertyID;
	private int WheelDestAlphaBlendPropertyID;
	private int WheelZWritePropertyID;
	/// <summary>
	/// InitMaterialProperties packs these four values into one vector in the order depth scale,
	/// depth offset, height scale, height offset. It reads them only when it runs, so a later
	/// change needs another call.
	/// </summary>
	public float WheelAODepthScale = 0.5f;
	public float WheelAODepthOffset = 0.5f;
	public float WheelAOHeightScale = 0.5f;
	public float WheelAOHeightOffset = 0.5f;
	/// <summary>
	/// The wheel speed is converted with MathUtils.MS2MPH and divided by this value, then clamped
	/// to 0..1. For example, a converted speed of 15 gives a blur of 0.5.
	/// </summary>
	public float MaxWheelBlurSpeed = 30.0f;
	/// <summary>
	/// Caps the opacity of the blurred spoke meshes. At full blur they show at this opacity,
	/// whereas the sharp spokes scale up to 1.
	/// </summary>
	public float MaxWheelBlurOpacity = 0.75f; 
	
	/// <summary>
	/// DuplicateMaterials fills all of these. DefaultPaintMaterial replaces the original paint on
	/// the renderers straight away. The per-part paint copies reach renderers only when
	/// ApplyMeshVariant assigns them to a part whose overrides ask for its own material.
	/// </summary>
	private Material DefaultPaintMaterial;
	private Material DoorPaintMaterial;
	private Material WingMirrorPaintMaterial;
	private Material SkirtPaintMaterial;
	private Material BootPaintMaterial;
	private Material BonnetPaintMaterial;
	private Material RoofPaintMaterial;
	private Material SpoilerPaintMaterial;
	private Material FrontBumperPaintMaterial;
	private Material RearBumperPaintMaterial;
	private Material FrontWingPaintMaterial;
	private Material RearWingPaintMaterial;
	private Material FrontWheelMaterial;
	private Material RearWheelMaterial;
	private Material FrontTyreMaterial;
	private Material RearTyreMaterial;
	private Material FrontWheelSpokesMaterial;
	private Material RearWheelSpokesMaterial;
	private Material FrontWheelSpokesBlurredMaterial;
	private Material RearWheelSpokesBlurredMaterial;
	private Material BrakeCaliperMaterial;
	private Material BrakeLightMaterial;
	private Material BrakeLightGlowMaterial;
	private Material HeadLightMaterial;
	private Material HeadLightGlowMaterial;

	/// <summary>
	/// One block per axle and spoke type, so spoke opacity can change per axle through
	/// SetPropertyBlock without writing to the shared material copy.
	/// </summary>
	private MaterialPropertyBlock FrontWheelSpokesMaterialProperties;
	private MaterialPropertyBlock RearWheelSpokesMaterialProperties;
	private MaterialPropertyBlock FrontWheelSpokesBlurredMaterialProperties;
	private MaterialPropertyBlock RearWheelSpokesBlurredMaterialProperties;

	/// <summary>
	/// Glow renderers flagged BrakeLightOnly. UpdateLights enables them only while the brake light
	/// timer is above zero.
	/// </summary>
	private List<MeshRenderer> BrakeLightOnlyGlows;

	/// <summary>
	/// Set true at the end of DuplicateMaterials and cleared by UnDuplicateMaterials. It decides
	/// whether lighting and wheel values go to the copies or the originals, and it gates wheel blur
	/// entirely.
	/// </summary>
	public bool MaterialsDuplicated { get; private set; }

	// For decals within the paint material
	private Texture2D DecalTexture;
	/// <summary>
	/// ApplyDecalProperties and ApplyBrakeCaliperProperties enable at most one entry of this list
	/// and disable the rest. A keyword added here joins that one-of-many rule.
	/// </summary>
	public static readonly string[] DecalKeywords = { "DECALS_SIMPLE", "DECALS_QUAD_TINT" };

	private Color BrakeLightColor;
	/// <summary>
	/// These base colours are read once from the original glow materials. UpdateLights scales their
	/// alpha fresh on every call, so the fades never compound.
	/// </summary>
	private Color BrakeLightGlowColor;
	private Color HeadLightColor;
	private Color HeadLightGlowColor;

	public const int LodCount = 3;

	// PARTICLE/TRAIL VFX:

	public float TyreSmokeWheelXOffset = -0.1f; // Shifting the wheel smoke in from the wheel mesh's outer edge
	private float TyreSmokeWheelMeshXOffset; // The half-width of the front right wheel mesh ... added to the above to get position of smoke at the wheel's outer edge
	/// <summary>
	/// Roots of the startline smoke. UpdateVisualWheels moves them to the outer edge of the rear
	/// wheels on every call.
	/// </summary>
	private Transform TyreSmokeLeftWheelParticleRoot;
	private Transform TyreSmokeRightWheelParticleRoot;
	/// <summary>
	/// Filled by InstantiateTyreSmoke. These lists stay null at low shader LOD or when the car has
	/// no rear-left wheel, and UpdateParticles skips null lists.
	/// </summary>
	private List<ParticleSystem> TyreSmokeStartlineParticleSystems;
	private List<ParticleSystem> TyreSmokeWheelParticleSystems;
	private List<ParticleSystem> TyreSmokeTrailParticleSystems;

	private float TimeSinceThrottle = 0.0f;

	/// <summary>
	/// Each flame stores the pose it uses when seen from the side and the pose it uses face-on.
	/// UpdateExhaustFlames blends between the two depending on the camera angle.
	/// </summary>
	struct eExhaustFlameEmitter
	{
		public ParticleSystem Emitter;
		public Quaternion DefaultRotation;
		public Quaternion FaceOnRotation;// The rotation that the particle emitter has when the car is being viewed from the side
	}
	/// <summary>
	/// Stays null when the LOD is low or there are no exhaust points, and UpdateExhaustFlames
	/// returns false in that case.
	/// </summary>
	private List<eExhaustFlameEmitter> ExhaustFlameEmitters;
	/// <summary>
	/// The average local position of the spawned flames. It is used as the point the camera angle
	/// is measured from.
	/// </summary>
	private Vector3 ExhaustFlameCentre;
	/// <summary>
	/// Holds the exhaust trails and the brake light trails. They are created with zero tint alpha,
	/// so they stay invisible until EnablePerfectTrails fades them in.
	/// </summary>
	private List<TrailRenderer> PerfectTrailRenderers;
	/// <summary>
	/// Lets EnablePerfectTrails ignore repeated requests for the state it is already in, so fades
	/// are not restarted every frame.
	/// </summary>
	private bool PerfectTrailsEnabled;

	// TYRE WHEEL SETTUP:

	public float FrontWheelCamber { get; set; }

	/// <summary>
	/// A camber angle in degrees. It is applied as a roll about the wheel's forward axis in
	/// UpdateVisualWheelRot and to the smoke roots. ApplyVariant sets it from the variant.
	/// </summary>
	public float RearWheelCamber { get; set; }

	/// <summary>
	/// These two offsets are in the wheel renderer's local space and give the point where the axle
	/// mesh attaches to the wheel.
	/// </summary>
	public float AxleWheelAnchorDepthOffset = -0.05f;
	public float AxleWheelAnchorHeightOffset = -0.15f;
	/// <summary>
	/// A height in the collider parent's space. It is used for the body end of the axle, which the
	/// axle mesh is turned to face.
	/// </summary>
	public float AxleBodyAnchorHeightOffset = -0.5f;

	// CAR:

	public float RearLightBrightness = 0.5f; // Adjustment to the rear lights glow

	// Cubemap reflection shader properties
	private ReflectionCubemapPropertyIDs[] ReflectionCubemapPropertyIDs;
	/// <summary>
	/// The blend weight of the first cubemap is written to this property. It is set to zero when no
	/// cubemap is active.
	/// </summary>
	private int ReflectionCubemapBlendID;
	/// <summary>
	/// A snapshot of the previous UpdateLighting input. Each call compares against it to decide
	/// which cubemap slots, weights and keywords need rewriting, then copies the new set into it.
	/// </summary>
	private ActiveReflectionCubemaps LastActiveReflectionCubemaps;
	/// <summary>
	/// These flags are computed once per public UpdateLighting call and read by the per-material
	/// overload. That overload is only valid inside that call.
	/// </summary>
	private bool SetCubemapsToNull;
	private bool UpdateCubemap1;
	private bool UpdateCubemap2;
	private bool UpdateCubemapBlend;
	private bool UpdateCubemapShaderKeywords;
	/// <summary>
	/// Starts at -1 so the first UpdateLighting differs from any non-negative clamped count and
	/// sets the lighting keywords.
	/// </summary>
	private int LastSpecLightCount;
	private bool UpdateLightingShaderKeywords;

	/// <summary>
	/// Copied from the lighting node. UpdateParticles writes it into the green channel of every
	/// smoke start colour.
	/// </summary>
	private float SmokeBrightness = 0.0f;

	/// <summary>
	/// Each entry records one material slot that ReplaceMaterial changed. UnDuplicateMaterials pops
	/// them to put the originals back.
	/// </summary>
	private Stack<DuplicateMaterialUndo> DuplicateMaterialsUndoList;

	/// <summary>
	/// Both timers stay in the range 0 to 1. UpdateLights moves them toward their target, and the
	/// values drive emissive masks and glow alpha.
	/// </summary>
	private float BrakeLightTimer;
	private float MainLightTimer;

	/// <summary>
	/// Records which renderer and which material slot were changed, and the material that was there
	/// before.
	/// </summary>
	private struct DuplicateMaterialUndo
	{
		public MeshRenderer Renderer;
		public int Index;
		public Material Material;

		public DuplicateMaterialUndo( MeshRenderer renderer, int index, Material mat )
		{
			Renderer = renderer;
			Index = index;
			Material = mat;
		}
	}

	/// <summary>
	/// Three slots reused on every UpdateLighting call. Lights with non-zero specular fill the
	/// first slots.
	/// </summary>
	private InterpolatedSplineLight[] SplineLights = new InterpolatedSplineLight[ 3 ];

	// Depth proxies

	private Mesh BodyDepthProxyMesh;
	/// <summary>
	/// Built by CreateDepthProxies. These are released by DestroyDepthProxies, both on OnDestroy
	/// and before a rebuild in ApplyMeshVariants.
	/// </summary>
	private Mesh WheelDepthProxyMesh;
	private GameObject BodyDepthProxy;
	private GameObject[] WheelDepthProxies;

	// On update

	private GlobalCarParams GlobalParams;
	private CarPerformanceParams PerformanceParams;

	/// <summary>
	/// Exponentially smoothed pitch and roll angles, carried from one UpdateBodyRoll call to the
	/// next.
	/// </summary>
	private float SmoothedPitchForce;
	private float SmoothedRollForce;
	/// <summary>
	/// Previous speed and heading, so UpdateBodyRoll can turn the change over one frame into
	/// acceleration and turn rate.
	/// </summary>
	private float LastCarSpeedMS;
	private float LastCarAng;

	/// <summary>
	/// Set in Init. Every ApplyBodyRollTransform starts from this pose, so pitch and roll never
	/// build up across frames.
	/// </summary>
	private Quaternion VisualBodyDefaultRotation;
	private Vector3 VisualBodyDefaultPosition;

	// Wheel blur
	private float LastFrontWheelBlurAmount;
	private float LastRearWheelBlurAmount;

	private CarShadow CarShadow;

	/// <summary>
	/// Must be called before UpdateBodyRoll. It also records the body's current local position as
	/// the rest position that lift is added to.
	/// </summary>
	public void Init( GlobalCarParams globalParams, CarPerformanceParams perfParams )
	{
		GlobalParams = globalParams;
		PerformanceParams = perfParams;

		// The rest rotation is a fixed half turn about Y, not the transform's current rotation.
		VisualBodyDefaultRotation = Quaternion.Euler( 0.0f, 180.0f, 0.0f );
		VisualBodyDefaultPosition = VisualBodyTransform.localPosition;
	}

	/// <summary>
	/// The order matters. Property IDs are needed by the spoke property blocks. The originals must
	/// be found before they can be cloned. Wheel values are then written to the clones. InitTrails
	/// runs before InitExhaustFlames, which destroys the exhaust marker objects both of them read.
	/// </summary>
	void Awake()
	{
		InitShaderProperties();
		FindOriginalMaterials();
		DuplicateMaterials();
		InitMaterialProperties();
		InitTyreSmoke();
		InitTrails();
		InitExhaustFlames();

		// May be null. UpdateLights checks this before passing light state to the shadow.
		CarShadow = GetComponentInChildren< CarShadow >();
	}

	/// <summary>
	/// Releases the proxy meshes and objects this component built at run time.
	/// </summary>
	void OnDestroy()
	{
		DestroyDepthProxies();
	}

	/// <summary>
	/// Runs after the frame's updates, so the body proxy copies the body pose after any roll
	/// applied earlier in the frame.
	/// </summary>
	void LateUpdate()
	{
		PhaseTimer.LateUpdateStart( "CarVisuals" );

		// Only the body proxy needs this. The wheel proxies are children of the wheel meshes and
		// follow them by themselves.
		UpdateDepthProxies();

		PhaseTimer.LateUpdateStop( "CarVisuals" );
	}

	/// <summary>
	/// Caches shader property IDs so later Set* calls skip string lookups. It also resets the
	/// cubemap and spec-light history, which forces a full write on the next UpdateLighting.
	/// </summary>
	public void InitShaderProperties()
	{
		LightAmbientColorPropertyID = Shader.PropertyToID( "_LightAmbientColor" );
		LightDirsPropertyID = Shader.PropertyToID( "_LightDirs" );
		LightColorsPropertyID = Shader.PropertyToID( "_LightColors" );
		EmissiveMasksPropertyID = Shader.PropertyToID( "_EmissiveMasks" );
		ColorPropertyID = Shader.PropertyToID( "_Color" );
		AOHorizPlanePropertyID = Shader.PropertyToID( "_AOHorizPlane" );
		AOVertPlanePropertyID = Shader.PropertyToID( "_AOVertPlane" );
		AOPlaneScaleAndOffsetsPropertyID = Shader.PropertyToID( "_AOPlaneScaleAndOffsets" );
		WheelBlurPropertyID = Shader.PropertyToID( "_AlbedoBlurAmount" );
		WheelSpokesOpacityPropertyID = Shader.PropertyToID( "_WheelSpokesOpacity" );
		WheelSourceColourBlendPropertyID = Shader.PropertyToID( "_SrcColourBlend" );
		WheelDestColourBlendPropertyID = Shader.PropertyToID( "_DstColourBlend" );
		WheelSourceAlphaBlendPropertyID = Shader.PropertyToID( "_SrcAlphaBlend" );
		WheelDestAlphaBlendPropertyID = Shader.PropertyToID( "_DstAlphaBlend" );
		WheelZWritePropertyID = Shader.PropertyToID( "_ZWrite" );

		// One ID set per cubemap slot, numbered from 1 to match the shader's property names.
		ReflectionCubemapPropertyIDs = new ReflectionCubemapPropertyIDs[ ActiveReflectionCubemaps.MaxCubemaps ];
		for ( int i = 0; i < ReflectionCubemapPropertyIDs.Length; ++i )
		{
			ReflectionCubemapPropertyIDs[ i ] = new ReflectionCubemapPropertyIDs( i + 1 );
		}

		ReflectionCubemapBlendID = Shader.PropertyToID( "_ReflectionCubemapBlend" );

		// The fresh snapshot makes the next comparison treat the current cubemaps as changed.
		LastActiveReflectionCubemaps = new ActiveReflectionCubemaps( -1 );

		LastSpecLightCount = -1;
	}

	
	/// <summary>
	/// Rescans only active children, because it is called after ApplyMeshVariants has switched
	/// variants on and off. The mesh list, bounds and the paint and detail material lists all
	/// describe the variant that is now visible.
	/// </summary>
	public void FindActiveMeshesAndMaterials()
	{
		ActiveBodyMeshes = new List< Mesh >();
		Bounds localBounds = new Bounds( Vector3.zero, Vector3.zero );

		HashSet< Material > uniquePaints = new HashSet< Material >();
		HashSet< Material > uniqueDetails = new HashSet< Material >();

		// Find all active meshes
		MeshFilter[] meshFilters = VisualBodyTransform.GetComponentsInChildren< MeshFilter >();
		// Null mesh filters or null meshes are skipped and do not count toward the bounds.
		foreach ( MeshFilter mf in meshFilters )
		{
			if ( mf == null )
			{
				continue;
			}

			Mesh mesh = mf.sharedMesh;
			if ( mesh == null )
			{
				continue;
			}

			ActiveBodyMeshes.Add( mesh );
			// Each mesh's own bounds are merged in, and LocalBodyBounds is assigned only once the
			// loop ends.
			localBounds.Encapsulate( mesh.bounds );

			// Get all unique materials on renderer of this mesh

			MeshRenderer renderer = mf.GetComponent< MeshRenderer >();
			if ( renderer == null )
			{
				continue;
			}

			var materials = renderer.sharedMaterials;
			foreach ( Material mat in materials )
			{
				if ( mat == null )
				{
					Debug.LogError( mf, "Null material on mesh renderer {0}", renderer.name.Quote() );
					continue;
				}

				Shader shader = mat.shader;
				if ( shader == null )
				{
					Debug.LogError( mat, "Null shader on material {0}", mat.name.Quote() );
					continue;
				}

				string shaderName = shader.name;
				// The sorting is by shader name. Paint is checked first, so a shader whose name
				// matches both words counts as paint, and a shader matching neither is ignored.
				if ( shaderName.Contains( "Car Paint" ) )
				{
					uniquePaints.Add( mat );
				}
				else if ( shaderName.Contains( "Car Detail" ) )
				{
					uniqueDetails.Add( mat );
				}
			}
		}

		// Extract support material sets

		ActiveBodyPaintMaterials = new List< Material >( uniquePaints );
		// The sets removed duplicates, so a material shared by several renderers is lit once per
		// UpdateLighting.
		ActiveBodyDetailMaterials = new List< Material >( uniqueDetails );

		LocalBodyBounds = localBounds;
	}

	/// <summary>
	/// Scans inactive children as well, so materials on hidden variants are found. Only a paint
	/// material on an active object becomes OriginalPaintMaterial, and the last such one wins. It
	/// also builds the per-wheel renderer lists and fresh spoke property blocks.
	/// </summary>
	public void FindOriginalMaterials()
	{
		OriginalPaintMaterial = null;
		HashSet< Material > uniqueDetailMaterials = new HashSet< Material >();

		BrakeLightOnlyGlows = new List< MeshRenderer >();

		// Renderers whose materials are neither paint nor detail and which carry a LightGlow are
		// sorted into brake and head glows by the sign of their local z.
		MeshRenderer[] meshRenderers = VisualBodyTransform.GetComponentsInChildren<MeshRenderer>( true );
		foreach ( MeshRenderer eachMesh in meshRenderers )
		{
			Material[] materials = eachMesh.sharedMaterials;
			foreach (Material mat in materials)
			{
				if ( mat == null )
				{
					continue;
				}

				Shader shader = mat.shader;
				if ( shader == null )
				{
					Debug.LogWarning( mat, "Null shader on material {0}", mat.name.Quote() );
					continue;
				}

				string shaderName = shader.name;

				if (shaderName.Contains("Car Paint"))
				{
					if ( eachMesh.gameObject.activeInHierarchy )
					{
						OriginalPaintMaterial = mat;
					}
				}
				else if ( shaderName.Contains( "Car Detail" ) )
				{
					uniqueDetailMaterials.Add( mat );
				}
				else if (eachMesh.gameObject.GetComponent<LightGlow>() != null)
				{
					// Positive local z means a brake glow. Those marked BrakeLightOnly are also
					// kept so UpdateLights can hide them when not braking.
					if (eachMesh.transform.localPosition.z > 0.0f)
					{
						this.OriginalBrakeLightGlowMaterial = eachMesh.sharedMaterial;

						// Keep a list of ones which need to be disabled when not braking
						LightGlow lightGlow = eachMesh.gameObject.GetComponent<LightGlow>();
						if ( lightGlow.BrakeLightOnly )
						{
							BrakeLightOnlyGlows.Add( eachMesh );
						}
					}
					else
					{
						this.OriginalHeadLightGlowMaterial = eachMesh.sharedMaterial;
					}
				}
			}
		}

		// These are still the original materials at this point. DuplicateMaterials swaps each
		// entry for its copy.
		BodyDetailMaterials = new List<Material>( uniqueDetailMaterials );

		// Extract wheel meshes and materials
		WheelMeshRenderers = new List< MeshRenderer >();
		// Each call creates fresh blocks with opacity 1, so earlier blur state is dropped.
		WheelSpokeMeshRenderers = new List< MeshRenderer >();
		WheelSpokeBlurredMeshRenderers = new List< MeshRenderer >();
		BrakeCaliperMeshRenderers = new List<MeshRenderer>();
		AxleMeshRenderers = new List<MeshRenderer>();

		// The blocks use WheelSpokesOpacityPropertyID, which is why InitShaderProperties has to
		// run first.
		FrontWheelSpokesMaterialProperties = CreateWheelSpokesMaterialProperties();
		RearWheelSpokesMaterialProperties = CreateWheelSpokesMaterialProperties();
		FrontWheelSpokesBlurredMaterialProperties = CreateWheelSpokesMaterialProperties();
		RearWheelSpokesBlurredMaterialProperties = CreateWheelSpokesMaterialProperties();

		// Every pass adds one entry to each of the five renderer lists, null if the part is
		// missing. This keeps every list aligned with the CarWheel indices.
		for (int wheelIndex = 0; wheelIndex < WheelMeshes.Length; ++wheelIndex)
		{
			MeshRenderer wheelMesh = null;
			MeshRenderer spokesMesh = null;
			MeshRenderer blurredSpokesMesh = null;
			MeshRenderer brakeCaliperMesh = null;
			MeshRenderer axleMesh = null;
			GameObject eachWheel = WheelMeshes[ wheelIndex ];
			if ( eachWheel != null )
			{
				wheelMesh = eachWheel.GetComponent<MeshRenderer>();
				if ( wheelMesh != null )
				{
					// Stops looking once both originals are known. A name containing "wheel" is
					// checked first, so a material named with both words counts as the wheel
					// material.
					if ( OriginalWheelMaterial == null || OriginalTyreMaterial == null )
					{
						foreach ( Material mat in wheelMesh.sharedMaterials )
						{
							if ( mat != null )
							{
								string matNameLwr = mat.name.ToLower();
								if ( matNameLwr.Contains( "wheel" ) )
								{
									OriginalWheelMaterial = mat;
								}
								else if ( matNameLwr.Contains( "tyre" ) )
								{
									OriginalTyreMaterial = mat;
								}
							}
						}
					}
				}

				// Loop over children for spoke/caliper meshes
				for ( int childIndex = 0; childIndex < eachWheel.transform.childCount; ++childIndex )
				{
					// Only children that have both a filter and a renderer are considered. If
					// several children match a word, the last one wins.
					Transform eachChild = eachWheel.transform.GetChild( childIndex );
					MeshFilter eachFilter        = eachChild.GetComponent<MeshFilter>();
					MeshRenderer eachRenderer    = eachChild.GetComponent<MeshRenderer>();
					if ( eachFilter != null && eachRenderer != null )
					{
						// "blur" is tested before "spoke", so a child whose name contains both
						// words is treated as the blurred spokes.
						string childNameLwr = eachChild.name.ToLower();
						if ( childNameLwr.Contains( "blur" ) )
						{
							blurredSpokesMesh = eachRenderer;
						}
						else if ( childNameLwr.Contains( "spoke" ) )
						{
							spokesMesh = eachRenderer;
						}
						else if ( childNameLwr.Contains( "caliper" ) )
						{
							brakeCaliperMesh = eachRenderer;
						}
						else if ( childNameLwr.Contains( "axle" ) )
						{
							axleMesh = eachRenderer;
						}
					}
				}

				// The first caliper mesh that has a matching material supplies the original. Later
				// wheels are assumed to use the same one.
				if ( OriginalBrakeCaliperMaterial == null && brakeCaliperMesh != null )
				{
					foreach ( Material mat in brakeCaliperMesh.sharedMaterials )
					{
						if ( mat != null && mat.name.ToLower().Contains( "caliper" ) )
						{
							OriginalBrakeCaliperMaterial = mat;
						}
					}
				}
			}

			WheelMeshRenderers.Add( wheelMesh );
			WheelSpokeMeshRenderers.Add( spokesMesh );
			WheelSpokeBlurredMeshRenderers.Add( blurredSpokesMesh );
			BrakeCaliperMeshRenderers.Add( brakeCaliperMesh );
			AxleMeshRenderers.Add( axleMesh );

			// Set the spokes meshes visible, the blurred ones to hidden when playing
			if ( Application.isPlaying )
			{
				// This only happens in play mode and matches a zero blur: sharp spokes visible,
				// blurred spokes hidden. UpdateWheelBlur changes it later.
				if (spokesMesh != null )
				{
					spokesMesh.enabled = true;
				}
				if (blurredSpokesMesh != null )
				{
					blurredSpokesMesh.enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Each block starts fully opaque. UpdateWheelBlur overwrites the opacity once the wheel is
	/// moving.
	/// </summary>
	private MaterialPropertyBlock CreateWheelSpokesMaterialProperties()
	{
		MaterialPropertyBlock matProps = new MaterialPropertyBlock();
		matProps.AddFloatProperty( WheelSpokesOpacityPropertyID, 1.0f );

		return matProps;
	}

	// Create copy of material for each instance of CarVisuals in scene and replace all references to original material
	public void DuplicateMaterials()
	{
		// The stack is reused and emptied on each call, so it only holds the swaps made by this
		// call.
		if ( DuplicateMaterialsUndoList == null )
		{
			DuplicateMaterialsUndoList = new Stack<DuplicateMaterialUndo>();
		}
		else
		{
			DuplicateMaterialsUndoList.Clear();
		}

		// Car paint quad tint duplicates
		if ( OriginalPaintMaterial != null )
		{
			// The default copy is put on every body renderer holding the original paint, including
			// inactive ones, and each swap is recorded.
			DefaultPaintMaterial = DuplicateBodyMaterial( OriginalPaintMaterial );

			// The per-part copies are not placed on any renderer here. ApplyMeshVariant assigns
			// them to the chosen part meshes.
			DoorPaintMaterial = Instantiate( OriginalPaintMaterial );
			WingMirrorPaintMaterial = Instantiate( OriginalPaintMaterial );
			SkirtPaintMaterial = Instantiate( OriginalPaintMaterial );
			BootPaintMaterial = Instantiate( OriginalPaintMaterial );
			BonnetPaintMaterial = Instantiate( OriginalPaintMaterial );
			RoofPaintMaterial = Instantiate( OriginalPaintMaterial );
			SpoilerPaintMaterial = Instantiate( OriginalPaintMaterial );
			FrontBumperPaintMaterial = Instantiate( OriginalPaintMaterial );
			RearBumperPaintMaterial = Instantiate( OriginalPaintMaterial );
			FrontWingPaintMaterial = Instantiate( OriginalPaintMaterial );
			RearWingPaintMaterial = Instantiate( OriginalPaintMaterial );
		}

		// Car body details
		if ( BodyDetailMaterials != null )
		{
			for ( int matIndex = 0; matIndex < BodyDetailMaterials.Count; ++matIndex )
			{
				// Each detail material is replaced in the list by its copy, which is already
				// swapped onto the renderers.
				BodyDetailMaterials[ matIndex ] = DuplicateBodyMaterial( BodyDetailMaterials[ matIndex ] );
			}
		}

		// Wheels

		if ( OriginalWheelMaterial != null )
		{
			// Each axle gets its own copy shared by its left and right wheel, so front and rear
			// can be tinted and blurred separately. All six wheel-related copies start from the
			// same original, but each only replaces it where that renderer actually uses it.
			FrontWheelMaterial = DuplicateWheelMaterial( OriginalWheelMaterial, WheelMeshRenderers[ CarWheel.FrontLeft ], WheelMeshRenderers[ CarWheel.FrontRight ], false );
			RearWheelMaterial = DuplicateWheelMaterial( OriginalWheelMaterial, WheelMeshRenderers[ CarWheel.RearLeft ], WheelMeshRenderers[ CarWheel.RearRight ], false );

			FrontWheelSpokesMaterial = DuplicateWheelMaterial( OriginalWheelMaterial, WheelSpokeMeshRenderers[ CarWheel.FrontLeft ], WheelSpokeMeshRenderers[ CarWheel.FrontRight ], false );
			RearWheelSpokesMaterial = DuplicateWheelMaterial( OriginalWheelMaterial, WheelSpokeMeshRenderers[ CarWheel.RearLeft ], WheelSpokeMeshRenderers[ CarWheel.RearRight ], false );


			FrontWheelSpokesBlurredMaterial = DuplicateWheelMaterial( OriginalWheelMaterial, WheelSpokeBlurredMeshRenderers[ CarWheel.FrontLeft ], WheelSpokeBlurredMeshRenderers[ CarWheel.FrontRight ], true );
			RearWheelSpokesBlurredMaterial = DuplicateWheelMaterial( OriginalWheelMaterial, WheelSpokeBlurredMeshRenderers[ CarWheel.RearLeft ], WheelSpokeBlurredMeshRenderers[ CarWheel.RearRight ], true );
		}

		// Tyres

		if ( OriginalTyreMaterial != null )
		{
			FrontTyreMaterial = DuplicateWheelMaterial( OriginalTyreMaterial, WheelMeshRenderers[ CarWheel.FrontLeft ], WheelMeshRenderers[ CarWheel.FrontRight ], false );
			RearTyreMaterial = DuplicateWheelMaterial( OriginalTyreMaterial, WheelMeshRenderers[ CarWheel.RearLeft ], WheelMeshRenderers[ CarWheel.RearRight ], false );

			// If the tyre has no blurred texture, the sharp texture is used for both. Blurring
			// then changes shader values without switching to another image.
			if ( OriginalTyreMaterial.GetTexture( "_AlbedoBlurred" ) == null )
			{
				// Assign the same blurred texture if none is specified
				Texture blurredTyreTex = OriginalTyreMaterial.GetTexture( "_Albedo" );
				FrontTyreMaterial.SetTexture( "_AlbedoBlurred", blurredTyreTex );
				RearTyreMaterial.SetTexture( "_AlbedoBlurred", blurredTyreTex );
			}
		}

		// Brake Caliper

		if ( OriginalBrakeCaliperMaterial != null )
		{
			// A single caliper copy is shared by all four wheels.
			BrakeCaliperMaterial = Instantiate( OriginalBrakeCaliperMaterial );
			for ( int i = 0; i < CarWheel.Count; ++i )
			{
				ReplaceMaterial( BrakeCaliperMeshRenderers[ i ], OriginalBrakeCaliperMaterial, BrakeCaliperMaterial );
			}
		}

		if ( BodyDetailMaterials != null )
		{
			// Among LIGHT detail copies, a name containing "head" marks the head light and any
			// other marks the brake light. If several match, the last one wins.
			foreach ( Material eachMat in BodyDetailMaterials )
			{
				var shaderType = GetDetailShaderType( eachMat );
				if ( shaderType == eShaderType.LIGHT )
				{
					if ( eachMat.name.ToLower().Contains( "head" ) )
					{ 
						HeadLightMaterial = eachMat;
					}
					else
					{
						BrakeLightMaterial = eachMat;
					}
				}
			}
		}

		if ( OriginalBrakeLightGlowMaterial != null )
		{
			BrakeLightGlowMaterial = DuplicateBodyMaterial( OriginalBrakeLightGlowMaterial );
			// The base glow colour comes from the original. UpdateLights only ever writes a scaled
			// alpha to the copy.
			BrakeLightGlowColor = OriginalBrakeLightGlowMaterial.GetColor( ColorPropertyID );
		}

		if ( OriginalHeadLightGlowMaterial != null )
		{
			HeadLightGlowMaterial = DuplicateBodyMaterial( OriginalHeadLightGlowMaterial );
			HeadLightGlowColor = OriginalHeadLightGlowMaterial.GetColor( ColorPropertyID );
		}

		MaterialsDuplicated = true;
	}

	/// <summary>
	/// Pops in reverse order of the swaps, so a slot replaced twice ends up with the material it
	/// had first. Does nothing unless duplication happened and the stack exists.
	/// </summary>
	public void UnDuplicateMaterials()
	{
		if ( MaterialsDuplicated && DuplicateMaterialsUndoList != null )
		{
			while ( DuplicateMaterialsUndoList.Count > 0 )
			{
				DuplicateMaterialUndo entry = DuplicateMaterialsUndoList.Pop();
				Material[] mats = entry.Renderer.sharedMaterials;
				mats[ entry.Index ] = entry.Material;
				entry.Renderer.sharedMaterials = mats;
			}

			DuplicateMaterialsUndoList.Clear();
			MaterialsDuplicated = false;
		}
	}

	/// <summary>
	/// Spawns one flame per exhaust point at that point's pose, then parents it to the body.
	/// Emission is off until UpdateExhaustFlames turns it on. Nothing is spawned at low shader LOD.
	/// </summary>
	private void InitExhaustFlames()
	{
		if ( ShaderLods.Lod == ShaderLods.LowLod )
		{
			return;
		}

		// InitTrails has already read these positions. After the Destroy calls below, the array
		// entries compare equal to null.
		if ( ExhaustPoints.Length > 0 )
		{
			Object prefab = Resources.Load( "vfx_Car_Exhaust_Flame" );

			ExhaustFlameEmitters = new List< eExhaustFlameEmitter >();

			ExhaustFlameCentre = Vector3.zero;

			foreach ( GameObject pos in ExhaustPoints )
			{
				if( pos != null )
				{
					// The flame prefab is loaded by name from Resources.
					GameObject newFlame = Instantiate( prefab, pos.transform.position, pos.transform.rotation ) as GameObject;
					newFlame.transform.parent = VisualBodyTransform;

					eExhaustFlameEmitter emitter = new eExhaustFlameEmitter();
					emitter.Emitter = newFlame.GetComponent<ParticleSystem>();
					emitter.Emitter.Play();
					// The system is started but left not emitting, so UpdateExhaustFlames only has
					// to toggle emission.
					emitter.Emitter.EnableEmission( false );

					emitter.DefaultRotation = newFlame.transform.localRotation;

					// Flip the emitter when the emitter is at an angle to compensate for the cards trying to face the camera
					if ( Mathf.Abs( emitter.DefaultRotation.eulerAngles.y ) > 90.0f )
					{
						// Unity reports Euler angles in 0..360, so any yaw above 90 degrees is
						// flipped here. For example, a yaw of 270 gets an extra half turn.
						emitter.DefaultRotation *= Quaternion.Euler( 0, 180, 0 ); // Rotate 180 here, rather than in scene to maintain blenderness of main rotation
					}

					// Elevate the emitter rotation by 15 degrees when the car is being viewed face-on
					emitter.FaceOnRotation = emitter.DefaultRotation * Quaternion.Euler( 15, 0, 0 );

					// The struct is copied into the list. Later code only reads these copies, so
					// that is enough.
					ExhaustFlameEmitters.Add( emitter );

					Destroy( pos );

					// The local positions are summed here and divided by the count after the loop
					// to give the average.
					ExhaustFlameCentre += emitter.Emitter.transform.localPosition;
				}
			}

			ExhaustFlameCentre /= (float)ExhaustFlameEmitters.Count;

		}
	}

	/// <summary>
	/// Exhaust trails are made only for points with negative local z. Brake-light trails are made
	/// for glows with positive local z that do not set HideLightTrails. Every trail starts with
	/// zero tint alpha. Nothing is made at low shader LOD.
	/// </summary>
	private void InitTrails()
	{
		if ( ShaderLods.Lod == ShaderLods.LowLod )
		{
			return;
		}

		PerfectTrailRenderers = new List<TrailRenderer>();

		if ( ExhaustPoints.Length > 0 )
		{
			Object prefab = Resources.Load<GameObject>( "LightTrails/Exhaust" );

			foreach ( GameObject pos in ExhaustPoints )
			{
				if ( pos == null )
				{
					continue;
				}

				Vector3 gapOffsets = pos.transform.localPosition;

				// Only exhaust points behind the local origin get a trail.
				if ( gapOffsets.z < 0.0f )
				{
					GameObject newTrail = Instantiate( prefab, pos.transform.position, pos.transform.rotation ) as GameObject;
					// worldPositionStays is true, so the trail keeps the exhaust point's spawn
					// pose after parenting.
					newTrail.transform.SetParent( VisualBodyTransform, true );

					PerfectTrailRenderers.Add( newTrail.GetComponentInChildren<TrailRenderer>() );
				}
			}
		}

		LightGlow[] lightGlows = VisualBodyTransform.GetComponentsInChildren< LightGlow >();
		if ( lightGlows.Length > 0 )
		{
			GameObject brakeLightPrefab = Resources.Load<GameObject>( "LightTrails/BrakeLight" );

			foreach ( LightGlow eachGlow in lightGlows )
			{
				if (eachGlow.HideLightTrails)
				{
					continue;
				}

				if ( eachGlow.transform.localPosition.z > 0.0f )
				{
					// The trail is parented with worldPositionStays false, so it sits at the
					// light's own local origin.
					GameObject eachTrailLight = Instantiate<GameObject>( brakeLightPrefab );

					// Set this as child of the light transform
					eachTrailLight.transform.SetParent( eachGlow.transform, false );

					PerfectTrailRenderers.Add( eachTrailLight.GetComponentInChildren<TrailRenderer>() );
				}
			}
		}

		// Reading .material gives each trail renderer its own material instance. Setting alpha
		// here does not affect other cars.
		foreach ( TrailRenderer tr in PerfectTrailRenderers )
		{
			tr.material.SetColor( "_TintColor", new Color( 1f, 1f, 1f, 0f ) );
		}
	}

	/// <summary>
	/// Each call rolls once: a 5% chance with throttle and 2% without. It returns whether the
	/// flames fire. Emitters are only changed when a main camera exists; otherwise the roll is
	/// still returned.
	/// </summary>
	public bool UpdateExhaustFlames( bool throttle )
	{
		bool ret = false;

		if ( ExhaustFlameEmitters != null )
		{
			// The chance applies per call, so how often flames appear depends on how often this is
			// called.
			float emissionRoll = Random.Range( 0.0f, 1.0f );
			ret = ( throttle && emissionRoll < 0.05f || !throttle && emissionRoll < 0.02f );

			Camera mainCam = Camera.main;

			if ( mainCam != null )
			{
				Vector3 toCent = mainCam.transform.position - VisualBodyTransform.TransformPoint( ExhaustFlameCentre );
				toCent.y = 0.0f;
				toCent.Normalize();

				Vector3 bodyFwd = VisualBodyTransform.forward;
				bodyFwd.y = 0.0f;
				bodyFwd.Normalize();

				// The angle is between the flattened direction to the camera and the body's
				// forward axis. 0 degrees means the camera looks along that axis.
				float angle = Mathf.Acos( Vector3.Dot( toCent, VisualBodyTransform.forward ) ) * Mathf.Rad2Deg;

				// 90 degrees or more gives 1. For example, 45 degrees gives 0.5, halfway between
				// the face-on and default rotations.
				float angleLerp = Mathf.Min( angle / 90.0f, 1.0f );

				for ( int i = 0; i < ExhaustFlameEmitters.Count; ++i )
				{
					eExhaustFlameEmitter emitter = ExhaustFlameEmitters[ i ];
					// Lerp runs from face-on at angleLerp 0 to the default rotation at 1.
					emitter.Emitter.transform.localRotation = Quaternion.Lerp( emitter.FaceOnRotation, emitter.DefaultRotation, angleLerp );

					emitter.Emitter.EnableEmission( ret );
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Returns the contact point when the collider touches ground. Otherwise it returns the point
	/// below the collider at full suspension travel plus the wheel radius.
	/// </summary>
	public Vector3 GetFloorPos( WheelCollider collider )
	{
		WheelHit hitInfo;
		bool hit = collider.GetGroundHit( out hitInfo );
		if ( hit )
		{
			return hitInfo.point;
		}

		return collider.transform.position - collider.transform.up * ( collider.suspensionDistance + collider.radius );
	}

	/// <summary>
	/// Rebuilds each wheel's position and rotation from its collider, moves the startline smoke
	/// roots, and updates spoke and tyre blur from the two axle speeds. ApplyVariant calls it with
	/// zero speeds and zero delta time, which only re-places the wheels.
	/// </summary>
	public void UpdateVisualWheels( WheelCollider[] colliders, float frontWheelSpeedMS, float rearWheelSpeedMS, float deltaTime )
	{
		// All four wheel meshes are required, because the axle frames below are built from their
		// positions.
		if ( WheelMeshes[ CarWheel.FrontLeft ] == null || WheelMeshes[ CarWheel.FrontRight ] == null || WheelMeshes[ CarWheel.RearLeft ] == null || WheelMeshes[ CarWheel.RearRight ] == null )
		{
			return;
		}

		// The forward direction is measured from the rear axle midpoint to the front axle
		// midpoint. The wheel positions read here are those set by the previous call.
		Vector3 visualFwd = ( WheelMeshes[ CarWheel.FrontLeft ].transform.position + WheelMeshes[ CarWheel.FrontRight ].transform.position ) * 0.5f
							- ( WheelMeshes[ CarWheel.RearLeft ].transform.position + WheelMeshes[ CarWheel.RearRight ].transform.position ) * 0.5f;
		Vector3 frontRight = Vector3.Normalize( WheelMeshes[ CarWheel.FrontRight ].transform.position - WheelMeshes[ CarWheel.FrontLeft ].transform.position );

		// Crossing forward with the axle's left-to-right direction gives each axle its own up
		// vector, so a tilted axle tilts its wheels.
		Vector3 frontUp = Vector3.Cross( visualFwd, frontRight );

		Vector3 rearRight = Vector3.Normalize( WheelMeshes[ CarWheel.RearRight ].transform.position - WheelMeshes[ CarWheel.RearLeft ].transform.position );
		Vector3 rearUp = Vector3.Cross( visualFwd, rearRight );

		// Reset before the four position updates, each of which may add one.
		NumWheelsOnGround = 0;

		UpdateVisualWheelPos( colliders[ CarWheel.FrontLeft ], WheelMeshes[ CarWheel.FrontLeft ] );
		UpdateVisualWheelPos( colliders[ CarWheel.FrontRight ], WheelMeshes[ CarWheel.FrontRight ] );
		UpdateVisualWheelPos( colliders[ CarWheel.RearLeft ], WheelMeshes[ CarWheel.RearLeft ] );
		UpdateVisualWheelPos( colliders[ CarWheel.RearRight ], WheelMeshes[ CarWheel.RearRight ] );

		Quaternion defaultFrontWheelRot = Quaternion.LookRotation( visualFwd, frontUp );
		Quaternion defaultRearWheelRot = Quaternion.LookRotation( visualFwd, rearUp );

		// Left wheels get the negated speed, because UpdateVisualWheelRot yaws them an extra 180
		// degrees.
		UpdateVisualWheelRot( colliders, CarWheel.FrontLeft, defaultFrontWheelRot, -frontWheelSpeedMS, FrontWheelCamber, deltaTime );
		UpdateVisualWheelRot( colliders, CarWheel.FrontRight, defaultFrontWheelRot, frontWheelSpeedMS, FrontWheelCamber, deltaTime );

		UpdateVisualWheelRot( colliders, CarWheel.RearLeft, defaultRearWheelRot, -rearWheelSpeedMS, RearWheelCamber, deltaTime );
		UpdateVisualWheelRot( colliders, CarWheel.RearRight, defaultRearWheelRot, rearWheelSpeedMS, RearWheelCamber, deltaTime );

		// Update wheel smoke root positions
		if ( TyreSmokeLeftWheelParticleRoot != null )
		{
			// Pushes the smoke outward along the wheel's right axis by the mesh half-width plus
			// TyreSmokeWheelXOffset, which places it near the tyre's outer edge.
			TyreSmokeLeftWheelParticleRoot.position = WheelMeshes[ CarWheel.RearLeft ].transform.position + WheelMeshes[ CarWheel.RearLeft ].transform.right * ( TyreSmokeWheelMeshXOffset + TyreSmokeWheelXOffset );
			// The camber sign is mirrored between left and right so the smoke leans the same way
			// as each rear wheel.
			TyreSmokeLeftWheelParticleRoot.rotation = defaultRearWheelRot * Quaternion.Euler( 0, 0, -RearWheelCamber );
		}

		if ( TyreSmokeRightWheelParticleRoot != null )
		{
			TyreSmokeRightWheelParticleRoot.position = WheelMeshes[ CarWheel.RearRight ].transform.position + WheelMeshes[ CarWheel.RearRight ].transform.right * ( TyreSmokeWheelMeshXOffset + TyreSmokeWheelXOffset );
			TyreSmokeRightWheelParticleRoot.rotation = defaultRearWheelRot * Quaternion.Euler( 0, 0, RearWheelCamber );
		}

		// Blur writes to the per-car copies, so it is skipped until duplication has happened.
		if ( MaterialsDuplicated )
		{
			// Sharp spokes get the blur value and blurred spokes get its inverse. At blur 0.5 with
			// MaxWheelBlurOpacity 0.75, sharp spokes show at 0.5 and blurred spokes at 0.375. At
			// 0, the blurred spokes are hidden; at 1, the sharp spokes are hidden.
			float frontWheelBlurAmount = Mathf.Clamp01( frontWheelSpeedMS * MathUtils.MS2MPH / MaxWheelBlurSpeed );
			// Materials and property blocks are only rewritten when the blur value changes, so a
			// steady speed costs nothing.
			if ( frontWheelBlurAmount != LastFrontWheelBlurAmount )
			{
				UpdateWheelBlur( WheelSpokeMeshRenderers[ CarWheel.FrontLeft ], WheelSpokeMeshRenderers[ CarWheel.FrontRight ], FrontWheelSpokesMaterialProperties, FrontWheelSpokesMaterial, frontWheelBlurAmount, LastFrontWheelBlurAmount, 1.0f );
				UpdateWheelBlur( WheelSpokeBlurredMeshRenderers[ CarWheel.FrontLeft ], WheelSpokeBlurredMeshRenderers[ CarWheel.FrontRight ], FrontWheelSpokesBlurredMaterialProperties, FrontWheelSpokesBlurredMaterial, 1.0f - frontWheelBlurAmount, 1.0f - LastFrontWheelBlurAmount, MaxWheelBlurOpacity );
				UpdateTyreBlur( FrontTyreMaterial, frontWheelBlurAmount );
			}

			float rearWheelBlurAmount = Mathf.Clamp01( rearWheelSpeedMS * MathUtils.MS2MPH / MaxWheelBlurSpeed );
			if ( rearWheelBlurAmount != LastRearWheelBlurAmount )
			{
				UpdateWheelBlur( WheelSpokeMeshRenderers[ CarWheel.RearLeft ], WheelSpokeMeshRenderers[ CarWheel.RearRight ], RearWheelSpokesMaterialProperties, RearWheelSpokesMaterial, rearWheelBlurAmount, LastRearWheelBlurAmount, 1.0f );
				UpdateWheelBlur( WheelSpokeBlurredMeshRenderers[ CarWheel.RearLeft ], WheelSpokeBlurredMeshRenderers[ CarWheel.RearRight ], RearWheelSpokesBlurredMaterialProperties, RearWheelSpokesBlurredMaterial, 1.0f - rearWheelBlurAmount, 1.0f - LastRearWheelBlurAmount, MaxWheelBlurOpacity );
				UpdateTyreBlur( RearTyreMaterial, rearWheelBlurAmount );
			}

			// Stored after both comparisons so the next call can detect a change.
			LastFrontWheelBlurAmount = frontWheelBlurAmount;
			LastRearWheelBlurAmount = rearWheelBlurAmount;
		}
	}

	/// <summary>
	/// Hides both renderers when blur is exactly 1. Otherwise it sets opacity (1 - blur) x
	/// maxOpacity through the property block. For materials capped at full opacity, it also
	/// switches between opaque and blended state when blur crosses zero.
	/// </summary>
	private void UpdateWheelBlur( MeshRenderer leftRenderer, MeshRenderer rightRenderer, MaterialPropertyBlock matProperties, Material mat, float blur, float lastBlur, float maxOpacity )
	{
		// Exactly 1 means the other spoke set is fully shown, so this set is turned off rather
		// than drawn at zero opacity.
		bool enabled = blur != 1.0f;
		if ( leftRenderer != null )
		{
			leftRenderer.enabled = enabled;
		}
		if ( rightRenderer != null )
		{
			rightRenderer.enabled = enabled;
		}

		if ( enabled == false )
		{
			return;
		}

		matProperties.SetFloat( WheelSpokesOpacityPropertyID, ( 1.0f - blur ) * maxOpacity );
		if ( leftRenderer != null )
		{
			leftRenderer.SetPropertyBlock( matProperties );
		}
		if ( rightRenderer != null )
		{
			rightRenderer.SetPropertyBlock( matProperties );
		}

		// The blurred spoke copies were set to alpha blending permanently when they were
		// duplicated. Only the sharp spokes, called with maxOpacity 1, switch state here.
		if ( mat != null && maxOpacity == 1.0f )
		{
			// Comparing the current and previous blur means the material is only rewritten when
			// blur moves between zero and non-zero.
			bool wantBlend = blur != 0.0f;
			bool lastBlend = lastBlur != 0.0f;
			if ( wantBlend != lastBlend )
			{
				if ( wantBlend )
				{
					mat.SetInt( WheelSourceColourBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.SrcAlpha );
					mat.SetInt( WheelDestColourBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha );
					mat.SetInt( WheelSourceAlphaBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.OneMinusDstAlpha );
					mat.SetInt( WheelDestAlphaBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.One );
					mat.SetInt( WheelZWritePropertyID, 0 );
					mat.renderQueue = AlphaWheelRenderQueue;
				}
				else
				{
					mat.SetInt( WheelSourceColourBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.One );
					mat.SetInt( WheelDestColourBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.Zero );
					mat.SetInt( WheelSourceAlphaBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.One );
					mat.SetInt( WheelDestAlphaBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.Zero );
					mat.SetInt( WheelZWritePropertyID, 1 );
					mat.renderQueue = OpaqueWheelRenderQueue;
				}
			}
		}
	}

	/// <summary>
	/// Passes the blur amount to the tyre shader. A missing tyre copy is skipped.
	/// </summary>
	private void UpdateTyreBlur( Material mat, float blur )
	{
		if ( mat != null )
		{
			mat.SetFloat( WheelBlurPropertyID, blur );
		}
	}

	/// <summary>
	/// Sets the wheel height from the actual suspension travel, with a lower limit of a fraction of
	/// full travel. It also counts the wheel as grounded when the collider reports a hit.
	/// </summary>
	private void UpdateVisualWheelPos( WheelCollider collider, GameObject mesh )
	{
		if ( collider == null )
		{
			return;
		}

		WheelHit hitInfo;
		bool hit = collider.GetGroundHit( out hitInfo );
		if ( hit )
		{
			NumWheelsOnGround++;
		}

		float suspensionDistance = collider.suspensionDistance;

		if ( hit )
		{
			Vector3 localHitPos = collider.transform.InverseTransformPoint( hitInfo.point );
			// The contact point lies below the collider, so its local y is negative. For example,
			// a hit 0.6 below with radius 0.3 gives a travel of 0.3.
			suspensionDistance = -localHitPos.y - collider.radius;
		}

		if ( PerformanceParams != null )
		{
			// The travel never goes below suspensionDistance x VisualSuspensionClamp.
			suspensionDistance = Mathf.Max( suspensionDistance, collider.suspensionDistance * PerformanceParams.VisualSuspensionClamp );
		}

		Vector3 pos = collider.transform.position - collider.transform.up * suspensionDistance;

		// Only the height is taken from the suspension. The wheel stays directly under its
		// collider horizontally.
		mesh.transform.position = new Vector3( collider.transform.position.x, pos.y, collider.transform.position.z );
	}

	/// <summary>
	/// Builds the wheel rotation from scratch every call: axle frame, then steer yaw plus a half
	/// turn for left wheels, then camber, then spin. The caliper copies the rotation from before
	/// the spin so it does not turn with the wheel. The axle is placed between a wheel anchor and a
	/// body anchor.
	/// </summary>
	private void UpdateVisualWheelRot( WheelCollider[] colliders, int wheelIndex, Quaternion defaultWheelRot, float wheelSpeedMS, float camber, float deltaTime )
	{
		WheelCollider collider = colliders[ wheelIndex ];
		if ( collider == null )
		{
			return;
		}

		// Skips wheels whose renderer list entry is missing or null.
		if ( WheelMeshRenderers == null || WheelMeshRenderers.Count <= wheelIndex )
		{
			return;
		}

		MeshRenderer wheelRenderer = WheelMeshRenderers[ wheelIndex ];

		if ( wheelRenderer == null )
		{
			return;
		}

		// Fall back to the frame's delta time when none is passed in
		float time = deltaTime == 0.0f ? Time.deltaTime : deltaTime;
		// A NaN speed is treated as stopped so it cannot spread into the stored rotation.
		if ( float.IsNaN( wheelSpeedMS ) )
		{
			wheelSpeedMS = 0.0f;
		}

		// Starting from the axle frame on every call means the steer, camber and spin below never
		// accumulate.
		wheelRenderer.transform.rotation = defaultWheelRot;

		// Left wheel meshes are turned half round, which is why UpdateVisualWheels negates their
		// speed.
		bool leftWheel = wheelIndex == CarWheel.FrontLeft || wheelIndex == CarWheel.RearLeft;
		float yDeg = !leftWheel ? collider.steerAngle : collider.steerAngle + 180.0f;
		wheelRenderer.transform.Rotate( 0, yDeg, camber, Space.Self );

		// This is the steered and cambered rotation before spin. The brake caliper reuses it so it
		// stays still while the wheel turns.
		Quaternion frontWheelRot = wheelRenderer.transform.rotation;

		// The anchor is taken before spin, so the axle end does not orbit with the wheel.
		Vector3 fixedWheelAnchorPos = wheelRenderer.transform.TransformPoint( new Vector3( AxleWheelAnchorDepthOffset, AxleWheelAnchorHeightOffset, 0.0f ) );

		// -1 is a sentinel speed. The speed is then derived from how far the wheel moved along its
		// forward axis since the last such call, divided by the time step.
		if ( wheelSpeedMS == -1.0f )
		{
			Vector3 deltaPos = wheelRenderer.transform.position - CurrentWheelPositions[ wheelIndex ];
			CurrentWheelPositions[ wheelIndex ] = wheelRenderer.transform.position;

			// Use dot product to get a signed speed
			wheelSpeedMS = Vector3.Dot( wheelRenderer.transform.forward, deltaPos ) / time;
		}

		// Degrees per step = speed / circumference x 360 x time. For example, 10 m/s on a 0.3
		// radius (circumference 1.885) for 0.016 s gives about 30.6 degrees.
		float wheelCirc = collider.radius * Mathf.PI * 2f;

		// calc mesh rotation
		float deltaDeg = ( ( wheelSpeedMS / wheelCirc ) * 360f ) * time;

		CurrentWheelRotations[ wheelIndex ] += deltaDeg;
		// Wrapping keeps the stored angle small, so float precision does not degrade over a long
		// race.
		CurrentWheelRotations[ wheelIndex ] %= 360.0f;

		// The spin is applied last, about the wheel's local X axis.
		wheelRenderer.transform.Rotate( CurrentWheelRotations[ wheelIndex ], 0, 0 );

		MeshRenderer brakeCaliperRenderer = BrakeCaliperMeshRenderers[ wheelIndex ];
		if ( brakeCaliperRenderer != null )
		{
			brakeCaliperRenderer.transform.rotation = frontWheelRot;
		}

		MeshRenderer axleRenderer = AxleMeshRenderers[ wheelIndex ];
		if ( axleRenderer != null )
		{
			axleRenderer.transform.position = fixedWheelAnchorPos;
			// The body end of the axle uses half the collider's sideways offset, a fixed height
			// and the same z, all in the collider parent's space. The axle mesh is then turned to
			// face that point.
			Vector3 pivotPosOnBodyWithSideOffset = collider.transform.parent.TransformPoint( new Vector3( collider.transform.localPosition.x * 0.5f, AxleBodyAnchorHeightOffset, collider.transform.localPosition.z ) );

			axleRenderer.transform.LookAt( pivotPosOnBodyWithSideOffset );
		}
	}

	// Init wheel smoke effects centered on wheels which will each have two children:
	// - One which smoothly rotates around the wheel with the suspension offset to give the appearance of smoke emitting from the tyre/road interface
	// - One positioned slightly behind the wheel as it rotates past for a longer trail
	private void InitTyreSmoke()
	{
		// No tyre smoke is created at low shader LOD, which leaves all smoke lists null.
		if ( ShaderLods.Lod == ShaderLods.LowLod )
		{
			return;
		}

		if ( WheelMeshes[ CarWheel.RearLeft ] == null )
		{
			// No wheels on this game object, might be a trigger
			return;
		}

		// Assumes the TyreSmokePrefabs asset exists in Resources.
		TyreSmokePrefabs smokePrefabs = Resources.Load< TyreSmokePrefabs >( "TyreSmokePrefabs" );

		// Wheel and trail smoke are parented to the transform of the first Rigidbody found here or
		// below, so they move with the physics body.
		var visualBodyTransform = GetComponentInChildren< Rigidbody >().transform;

		// The lists are created even when some prefabs are missing, so UpdateTyreSmoke can still
		// iterate them.
		TyreSmokeStartlineParticleSystems = new List<ParticleSystem>();
		TyreSmokeWheelParticleSystems = new List<ParticleSystem>();
		TyreSmokeTrailParticleSystems = new List<ParticleSystem>();

		if ( smokePrefabs.Wheel)
		{
			InstantiateTyreSmoke( smokePrefabs.Wheel, WheelMeshes[ CarWheel.RearLeft ].transform.position, transform.rotation, visualBodyTransform, TyreSmokeWheelParticleSystems );
			InstantiateTyreSmoke( smokePrefabs.Wheel, WheelMeshes[ CarWheel.RearRight ].transform.position, transform.rotation, visualBodyTransform, TyreSmokeWheelParticleSystems );
		}

		if ( smokePrefabs.Trail)
		{
			InstantiateTyreSmoke( smokePrefabs.Trail, transform.TransformPoint( TyreSmokeTrailOffset ), transform.rotation, visualBodyTransform, TyreSmokeTrailParticleSystems );
		}

		if ( smokePrefabs.StartlineLeft != null )
		{
			// Startline smoke is parented to this object at the origin. UpdateVisualWheels
			// positions it at the rear wheels every call.
			TyreSmokeLeftWheelParticleRoot = InstantiateTyreSmoke( smokePrefabs.StartlineLeft, Vector3.zero, Quaternion.identity, transform, TyreSmokeStartlineParticleSystems);
		}

		if ( smokePrefabs.StartlineRight != null )
		{
			TyreSmokeRightWheelParticleRoot = InstantiateTyreSmoke( smokePrefabs.StartlineRight, Vector3.zero, Quaternion.identity, transform, TyreSmokeStartlineParticleSystems);
		}

		// The front-right wheel's mesh half-width along X sets how far out the startline smoke
		// sits.
		GameObject leftWheel = WheelMeshes[ CarWheel.FrontRight ];

		// Set wheel smoke widths
		if ( leftWheel != null )
		{
			var leftWheelMesh = WheelMeshes[ CarWheel.FrontRight ].GetComponent<MeshFilter>().sharedMesh;
			if( leftWheelMesh != null )
			{
				TyreSmokeWheelMeshXOffset = leftWheelMesh.bounds.extents.x;
			}
		}
	}

	/// <summary>
	/// Spawns the effect, parents it, and adds every particle system in it to the given list with
	/// emission off. It returns the root so the caller can move it.
	/// </summary>
	private Transform InstantiateTyreSmoke( GameObject effect, Vector3 position, Quaternion rotation, Transform parent, List< ParticleSystem > particleSystems )
	{
		GameObject instance = Instantiate(effect, position, rotation) as GameObject;
		instance.transform.parent = parent;

		var systems = instance.GetComponentsInChildren< ParticleSystem >();
		for ( int i = 0; i < systems.Length; ++i )
		{
			particleSystems.Add( systems[ i ] );
			systems[ i ].EnableEmission( false );
		}
		return instance.transform;
	}
	
	/// <summary>
	/// Each smoke group gets its own alpha. UpdateParticles turns emission on or off from that
	/// alpha.
	/// </summary>
	public void UpdateTyreSmoke( float startLineAlpha, float wheelAlpha, float trailAlpha )
	{
		UpdateParticles( TyreSmokeStartlineParticleSystems, startLineAlpha );

		UpdateParticles( TyreSmokeWheelParticleSystems, wheelAlpha );

		UpdateParticles( TyreSmokeTrailParticleSystems, trailAlpha );
	}
	
	/// <summary>
	/// Sets alpha and green in the start colour of each system, and leaves red and blue untouched.
	/// Emission is on only above an alpha of 0.1; for example, 0.05 still sets the colour but stops
	/// emission.
	/// </summary>
	public void UpdateParticles( List<ParticleSystem> particles, float alpha )
	{
		if ( particles != null )
		{
			for ( int i = 0; i < particles.Count; ++i )
			{
				var p = particles[ i ];
				var col = p.startColor;
				col.a = alpha;
				// The green channel carries the track's smoke brightness, not a literal green
				// tint.
				col.g = SmokeBrightness;
				p.startColor = col;
				p.EnableEmission( alpha > 0.1f );
			}
		}
	}

	/// <summary>
	/// Starts a fade on every trail only when the state changes. If it does not change, running
	/// fades are left alone.
	/// </summary>
	public void EnablePerfectTrails( bool enabled )
	{
		if ( PerfectTrailRenderers != null && PerfectTrailsEnabled != enabled )
		{
			for ( int i = 0; i < PerfectTrailRenderers.Count; ++i )
			{
				CoroutineHelper.StartCoroutine( FadeTrail( PerfectTrailRenderers[i], enabled ) );
			}

			PerfectTrailsEnabled = enabled;
		}
	}

	/// <summary>
	/// Fades the tint alpha over 0.4 seconds of unscaled time, so it still runs when the game is
	/// paused or slowed. It enables the renderer before a fade-in and disables it only after a
	/// fade-out. It stops early if the renderer is destroyed.
	/// </summary>
	private IEnumerator FadeTrail( TrailRenderer trailRenderer, bool enabled )
	{
		float time = 0.0f;
		float duration = 0.4f;

		// The RGB comes from the current tint, so only alpha changes.
		Color newColour = trailRenderer.material.GetColor( "_TintColor" );

		if ( enabled )
		{
			trailRenderer.enabled = enabled;
		}

		// Progress can end below 1 on the last pass, so the final alpha is written again after the
		// loop.
		while ( time <= duration )
		{
			float progress = time / duration;
			newColour.a = ( enabled ? progress : 1.0f - progress );
			trailRenderer.material.SetColor( "_TintColor", newColour );

			time += Time.unscaledDeltaTime;

			yield return null;

			// Exit coroutine when the trail renderer has been destroyed to prevent errors.
			if ( trailRenderer == null )
			{
				yield break;
			}
		}

		// Snaps to exactly 0 or 1 so the loop's last partial step does not leave the trail
		// slightly visible.
		newColour.a = !enabled ? 0 : 1;
		trailRenderer.material.SetColor( "_TintColor", newColour );
		if ( !enabled )
		{
			trailRenderer.enabled = enabled;
		}
	}

	/// <summary>
	/// Converts the centre of the local body bounds to world space using the body's current pose.
	/// </summary>
	public Vector3 GetVisualBodyCentre()
	{
		return VisualBodyTransform.TransformPoint( LocalBodyBounds.center );
	}

	/// <summary>
	/// Turns the change in speed into pitch and the change in heading into roll, clamps both, and
	/// smooths them over time. It then applies them about an axis across the spline direction. It
	/// needs Init to have supplied both parameter objects.
	/// </summary>
	public void UpdateBodyRoll( Vector3 splineLook, float carSpeedMS, float carAng )
	{
		// Pitch
		{
			// This is speed change per second, using the frame delta time.
			float carAccel = ( carSpeedMS - LastCarSpeedMS ) / Time.deltaTime;
			float curPitchForce = carAccel * PerformanceParams.BodyPitchAccelForce;
			// The clamp is asymmetric: BodyPitchAccelMax limits the negative side and
			// BodyPitchDecelMax limits the positive side.
			curPitchForce = Mathf.Clamp( curPitchForce, -PerformanceParams.BodyPitchAccelMax, PerformanceParams.BodyPitchDecelMax );

			// Ramp pitch with force
			curPitchForce *= Mathf.Min( carSpeedMS * MathUtils.MS2MPH / GlobalParams.BodyPitchMaxForceSpeed, 1.0f );

			// Damp rotation
			float lensTimeFilterDamping = HubCamera.GetTimeAdjustedFilterDamping( GlobalParams.BodyPitchForceSmoothing );
			// Exponential smoothing: a damping of 0.8 keeps 80% of the old value and takes 20% of
			// the new one.
			SmoothedPitchForce = curPitchForce * ( 1.0f - lensTimeFilterDamping ) + SmoothedPitchForce * lensTimeFilterDamping;
		}

		// Roll
		{
			float headingChange = carAng - LastCarAng;
			// Wraps the heading change into -180..180. For example, going from 350 to 10 degrees
			// gives -340, which becomes +20.
			if ( headingChange > 180.0f )
			{
				headingChange -= 360.0f;
			}
			else if ( headingChange < -180.0f )
			{
				headingChange += 360.0f;
			}
			// Turns the per-frame heading change into a rate per second before scaling it into
			// roll.
			headingChange /= Time.deltaTime;

			float curRollForce = headingChange * PerformanceParams.BodyRollForce;
			curRollForce = Mathf.Clamp( curRollForce, -PerformanceParams.BodyRollMax, PerformanceParams.BodyRollMax );

			// Smooth rotation adjustment
			float lensTimeFilterDamping = HubCamera.GetTimeAdjustedFilterDamping( GlobalParams.BodyRollForceSmoothing );
			SmoothedRollForce = curRollForce * ( 1.0f - lensTimeFilterDamping ) + SmoothedRollForce * lensTimeFilterDamping;
		}

		// The spline direction is turned a quarter turn in the XZ plane, giving a horizontal axis
		// across the direction of travel to pitch about.
		Vector3 pitchAxis = new Vector3( splineLook.z, 0.0f, -splineLook.x );

		ApplyBodyRollTransform( pitchAxis, SmoothedPitchForce, SmoothedRollForce );

		// Stored after use so the next call measures changes across exactly one frame.
		LastCarSpeedMS = carSpeedMS;
		LastCarAng = carAng;
	}

	/// <summary>
	/// Resets the body to its rest pose, rolls about its local forward axis, then pitches about the
	/// world-space axis. It lifts the body by the larger of the two lift values. For example, pitch
	/// 2 x 0.01 = 0.02 and roll 3 x 0.005 = 0.015 gives a lift of 0.02.
	/// </summary>
	public void ApplyBodyRollTransform( Vector3 pitchAxis, float pitchRotation, float rollRotation )
	{
		// If Init was never called, this reads the parameters from a CarParams component on this
		// object.
		if ( PerformanceParams == null )
		{
			Debug.LogWarning( Topic.CarPhysics, "Null PerformanceParams in CarVisuals.ApplyBodyRollTransform()" );
			var carParams = GetComponent< CarParams >();
			Init( carParams.Global, carParams.Performance );
		}

		VisualBodyTransform.localRotation = VisualBodyDefaultRotation;
		VisualBodyTransform.Rotate( Vector3.forward, rollRotation, Space.Self );

		if ( pitchRotation != 0.0f )
		{
			// A zero pitch is skipped. The pitch axis is in world space, unlike the local roll
			// above.
			VisualBodyTransform.Rotate( pitchAxis, pitchRotation, Space.World );
		}

		float pitchHeight = Mathf.Abs( pitchRotation ) * PerformanceParams.BodyPitchHeightScale;
		float rollHeight  = Mathf.Abs( rollRotation )  * PerformanceParams.BodyRollHeightScale;

		float maxHeight = Mathf.Max( pitchHeight, rollHeight );
		VisualBodyTransform.localPosition = VisualBodyDefaultPosition + new Vector3( 0.0f, maxHeight, 0.0f );
	}

	// In PBR all lighting is performed in linear colour space
	public static Vector4 ToLinear( Color col )
	{
		// Squaring each channel approximates a gamma of 2. For example, 0.5 becomes 0.25. Alpha is
		// left alone.
		return new Vector4( col.r * col.r, col.g * col.g, col.b * col.b, col.a );
	}

	// Keep specular colour constant when applying a specified alpha
	public static Vector4 ToLinear( Color col, float alpha )
	{
		// Here the alpha is replaced. UpdateLighting uses it to carry each light's specular
		// strength next to its colour.
		return new Vector4( col.r * col.r, col.g * col.g, col.b * col.b, alpha );
	}

	
	/// <summary>
	/// Orders the three spline lights with specular lights first, then packs their directions and
	/// colours into matrices. It works out which cubemap and keyword values changed since the last
	/// call and pushes everything to the per-car copies or to the originals.
	/// </summary>
	public void UpdateLighting( InterpolatedSplineLightingNode lighting, ActiveReflectionCubemaps activeCubemaps )
	{
		SmokeBrightness = lighting.SmokeBrightness;

		// Sort spline lights so lights with non-zero specular go first
		int activeSpecLightCount = 0;
		// For example, if Light1 has zero specular and Light2 and Light3 do not, the slots become
		// Light2, Light3, Light1 and the specular count is 2.
		if ( lighting.Light1.Specular != 0.0f )
		{
			SplineLights[ activeSpecLightCount++ ] = lighting.Light1;
		}
		if ( lighting.Light2.Specular != 0.0f )
		{
			SplineLights[ activeSpecLightCount++ ] = lighting.Light2;
		}
		if ( lighting.Light3.Specular != 0.0f )
		{
			SplineLights[ activeSpecLightCount++ ] = lighting.Light3;
		}

		// The shader keyword count is the number of specular lights, clamped to the range the
		// current shader LOD supports.
		int specLightCount = Mathf.Clamp( activeSpecLightCount, ShaderLods.MinSpecularLights, ShaderLods.NumSpecularLights );

		// This second pass adds the zero-specular lights after the specular ones, so all three
		// slots are filled.
		if ( lighting.Light1.Specular == 0.0f )
		{
			SplineLights[ activeSpecLightCount++ ] = lighting.Light1;
		}
		if ( lighting.Light2.Specular == 0.0f )
		{
			SplineLights[ activeSpecLightCount++ ] = lighting.Light2;
		}
		if ( lighting.Light3.Specular == 0.0f )
		{
			SplineLights[ activeSpecLightCount++ ] = lighting.Light3;
		}


		// Directions are negated before packing. The fourth row stays zero because the matrix has
		// room for four lights and only three are used.
		Matrix4x4 lightDirs = new Matrix4x4();
		lightDirs.SetRow( 0, -SplineLights[ 0 ].Dir );
		lightDirs.SetRow( 1, -SplineLights[ 1 ].Dir );
		lightDirs.SetRow( 2, -SplineLights[ 2 ].Dir );
		lightDirs.SetRow( 3, Vector4.zero );

		Matrix4x4 lightCols = new Matrix4x4();

		// Each row is a linear colour with that light's specular strength in alpha.
		lightCols.SetRow( 0, ToLinear( SplineLights[ 0 ].Color, SplineLights[ 0 ].Specular ) );
		lightCols.SetRow( 1, ToLinear( SplineLights[ 1 ].Color, SplineLights[ 1 ].Specular ) );
		lightCols.SetRow( 2, ToLinear( SplineLights[ 2 ].Color, SplineLights[ 2 ].Specular ) );
		lightCols.SetRow( 3, Vector4.zero );

		// The ambient occlusion planes pass through the body origin, one facing the body's right
		// axis and one facing its up axis.
		Vector4 aoHorizPlane   = MathUtils.PlaneToVector4( VisualBodyTransform.right, VisualBodyTransform.position );
		Vector4 aoVertPlane    = MathUtils.PlaneToVector4( VisualBodyTransform.up,    VisualBodyTransform.position );

		// These dirty flags let the per-material overload skip cubemap and keyword writes that
		// would repeat last call's values.
		SetCubemapsToNull      = activeCubemaps.Count == 0 && LastActiveReflectionCubemaps.Count != 0;
		UpdateCubemap1         = activeCubemaps.Count >= 1 && activeCubemaps.Cubemaps[0] != LastActiveReflectionCubemaps.Cubemaps[0];
		UpdateCubemap2         = activeCubemaps.Count >= 2 && activeCubemaps.Cubemaps[1] != LastActiveReflectionCubemaps.Cubemaps[1];
		UpdateCubemapBlend     = activeCubemaps.Count >= 1 && activeCubemaps.Weights[0] != LastActiveReflectionCubemaps.Weights[0];
		UpdateCubemapShaderKeywords = activeCubemaps.Count != LastActiveReflectionCubemaps.Count;
		UpdateLightingShaderKeywords = specLightCount != LastSpecLightCount;

		// With copies in place, only the active part materials and the per-axle wheel copies are
		// lit. Without copies, the originals are lit, which affects every renderer that shares
		// them.
		if ( MaterialsDuplicated )
		{
			int skinsCount;

			skinsCount = ActiveBodyPaintMaterials.Count;
			for ( int i = 0; i < skinsCount; ++i )
			{
				Material skin = ActiveBodyPaintMaterials[ i ];

				UpdateLighting( skin, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			}

			skinsCount = ActiveBodyDetailMaterials.Count;
			for ( int i = 0; i < skinsCount; ++i )
			{
				Material eachMat = ActiveBodyDetailMaterials[ i ];

				UpdateLighting( eachMat, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			}

			UpdateLighting( FrontWheelMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			UpdateLighting( RearWheelMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			UpdateLighting( FrontTyreMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			UpdateLighting( RearTyreMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			UpdateLighting( FrontWheelSpokesMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			UpdateLighting( RearWheelSpokesMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			UpdateLighting( FrontWheelSpokesBlurredMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			UpdateLighting( RearWheelSpokesBlurredMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			UpdateLighting( BrakeCaliperMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );

			UpdateAOPlanes( FrontWheelMaterial, aoHorizPlane, aoVertPlane );
			UpdateAOPlanes( RearWheelMaterial, aoHorizPlane, aoVertPlane );
			UpdateAOPlanes( FrontTyreMaterial, aoHorizPlane, aoVertPlane );
			UpdateAOPlanes( RearTyreMaterial, aoHorizPlane, aoVertPlane );
			UpdateAOPlanes( FrontWheelSpokesMaterial, aoHorizPlane, aoVertPlane );
			UpdateAOPlanes( RearWheelSpokesMaterial, aoHorizPlane, aoVertPlane );
			UpdateAOPlanes( FrontWheelSpokesBlurredMaterial, aoHorizPlane, aoVertPlane );
			UpdateAOPlanes( RearWheelSpokesBlurredMaterial, aoHorizPlane, aoVertPlane );
		}
		else
		{
			// Only the original paint and detail materials, the wheel and the tyre are lit in this
			// branch.
			UpdateLighting( OriginalPaintMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );

			int skinsCount = BodyDetailMaterials.Count;
			for ( int i = 0; i < skinsCount; ++i )
			{
				Material eachMat = BodyDetailMaterials[ i ];

				UpdateLighting( eachMat, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			}

			UpdateLighting( OriginalWheelMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );
			UpdateLighting( OriginalTyreMaterial, lighting, lightDirs, lightCols, specLightCount, activeCubemaps );

			UpdateAOPlanes( OriginalWheelMaterial, aoHorizPlane, aoVertPlane );
			UpdateAOPlanes( OriginalTyreMaterial, aoHorizPlane, aoVertPlane );

		}

		// The snapshot is taken after all materials are written, so every material sees the same
		// dirty flags this call.
		LastActiveReflectionCubemaps.CopyFrom( activeCubemaps );
		LastSpecLightCount = specLightCount;
	}

	/// <summary>
	/// Writes both occlusion planes to one material. A missing copy is skipped.
	/// </summary>
	private void UpdateAOPlanes( Material mat, Vector4 aoHorizPlane, Vector4 aoVertPlane )
	{
		if ( mat != null )
		{
			mat.SetVector( AOHorizPlanePropertyID, aoHorizPlane );
			mat.SetVector( AOVertPlanePropertyID, aoVertPlane );
		}
	}

	// Set the shader LightAmbientColor to the chosen track ambient color
	private void UpdateLighting( Material mat, InterpolatedSplineLightingNode lighting, Matrix4x4 lightDirs, Matrix4x4 lightCols, int specLightCount, ActiveReflectionCubemaps activeCubemaps )
	{
		// Light directions and colours are written every call. Keywords and cubemaps are written
		// only when the flags computed by the caller say they changed.
		if ( mat != null )
		{
			mat.SetVector( LightAmbientColorPropertyID, lighting.AmbientColor );
			mat.SetMatrix( LightDirsPropertyID, lightDirs );
			mat.SetMatrix( LightColorsPropertyID, lightCols );

			if ( UpdateLightingShaderKeywords )
			{
				SplineLighting.SetShaderKeywords( mat, specLightCount );
			}

			// With no active cubemaps, the first slot is cleared and its blend weight zeroed.
			// Otherwise only the changed slots and the changed weight are rewritten.
			if ( SetCubemapsToNull )
			{
				ReflectionCubemap.SetNullShaderProperties( mat, ReflectionCubemapPropertyIDs[ 0 ] );
				mat.SetFloat( ReflectionCubemapBlendID, 0.0f );
			}
			else
			{
				if ( UpdateCubemap1 )
				{
					activeCubemaps.Cubemaps[ 0 ].SetShaderProperties( mat, ReflectionCubemapPropertyIDs[ 0 ] );
				}
				if ( UpdateCubemap2 )
				{
					activeCubemaps.Cubemaps[ 1 ].SetShaderProperties( mat, ReflectionCubemapPropertyIDs[ 1 ] );
				}
				if ( UpdateCubemapBlend )
				{
					mat.SetFloat( ReflectionCubemapBlendID, activeCubemaps.Weights[ 0 ] );
				}
			}
			if ( UpdateCubemapShaderKeywords )
			{
				activeCubemaps.SetShaderKeywords( mat );
			}
		}
	}

	/// <summary>
	/// Writes the packed wheel occlusion scale and offsets to the per-axle wheel, tyre and spoke
	/// copies after duplication, or to the original wheel and tyre before it.
	/// </summary>
	public void InitMaterialProperties()
	{
		Vector4 aoPlaneProperty = new Vector4( WheelAODepthScale, WheelAODepthOffset, WheelAOHeightScale, WheelAOHeightOffset );
		if ( MaterialsDuplicated )
		{
			if ( FrontWheelMaterial != null )
			{
				FrontWheelMaterial.SetVector( AOPlaneScaleAndOffsetsPropertyID, aoPlaneProperty );
			}
			if ( RearWheelMaterial != null )
			{
				RearWheelMaterial.SetVector( AOPlaneScaleAndOffsetsPropertyID, aoPlaneProperty );
			}
			if ( FrontTyreMaterial != null )
			{
				FrontTyreMaterial.SetVector( AOPlaneScaleAndOffsetsPropertyID, aoPlaneProperty );
			}
			if ( RearTyreMaterial != null )
			{
				RearTyreMaterial.SetVector( AOPlaneScaleAndOffsetsPropertyID, aoPlaneProperty );
			}

			if ( FrontWheelSpokesMaterial != null )
			{
				FrontWheelSpokesMaterial.SetVector( AOPlaneScaleAndOffsetsPropertyID, aoPlaneProperty );
			}
			if ( RearWheelSpokesMaterial != null )
			{
				RearWheelSpokesMaterial.SetVector( AOPlaneScaleAndOffsetsPropertyID, aoPlaneProperty );
			}
			if ( FrontWheelSpokesBlurredMaterial != null )
			{
				FrontWheelSpokesBlurredMaterial.SetVector( AOPlaneScaleAndOffsetsPropertyID, aoPlaneProperty );
			}
			if ( RearWheelSpokesBlurredMaterial != null )
			{
				RearWheelSpokesBlurredMaterial.SetVector( AOPlaneScaleAndOffsetsPropertyID, aoPlaneProperty );
			}
		}
		else
		{
			// WHEEL
			if ( OriginalWheelMaterial != null )
			{
				OriginalWheelMaterial.SetVector( AOPlaneScaleAndOffsetsPropertyID, aoPlaneProperty );
			}
			if ( OriginalTyreMaterial != null )
			{
				OriginalTyreMaterial.SetVector( AOPlaneScaleAndOffsetsPropertyID, aoPlaneProperty );
			}
		}
	}

	/// <summary>
	/// Moves the brake and main light timers toward on or off at 8 per second, so a full fade takes
	/// 0.125 seconds. With instant set they jump straight to 0 or 1. The timers then drive the
	/// emissive masks, glow alpha and brake-only glows.
	/// </summary>
	public void UpdateLights ( bool brakeLightsOn, bool mainLightsOn, bool instant )
	{
		float fadeMultiplier = 8.0f;

		if ( instant )
		{
			BrakeLightTimer = brakeLightsOn ? 1.0f : 0.0f;
			MainLightTimer = mainLightsOn ? 1.0f : 0.0f;
		}
		else
		{
			if ( brakeLightsOn )
			{
				BrakeLightTimer = Mathf.Min( BrakeLightTimer + fadeMultiplier * Time.deltaTime, 1.0f );
			}
			else
			{
				BrakeLightTimer = Mathf.Max( BrakeLightTimer - fadeMultiplier * Time.deltaTime, 0.0f );
			}

			if ( mainLightsOn )
			{
				MainLightTimer = Mathf.Min( MainLightTimer + fadeMultiplier * Time.deltaTime, 1.0f );
			}
			else
			{
				MainLightTimer = Mathf.Max( MainLightTimer - fadeMultiplier * Time.deltaTime, 0.0f );
			}
		}

		if ( BrakeLightMaterial != null )
		{
			// The brake light shader receives the dimmed main light in x and the brake level in y.
			BrakeLightMaterial.SetVector( EmissiveMasksPropertyID, new Vector4( MainLightTimer * RearLightBrightness, BrakeLightTimer, 0, 0 ) );
		}

		if ( BrakeLightGlowMaterial != null )
		{
			Color col = BrakeLightGlowColor;
			// The glow follows whichever is brighter. For example, with the main lights on, no
			// braking and RearLightBrightness 0.5, alpha is half the base alpha.
			col.a *= Mathf.Max( BrakeLightTimer, MainLightTimer * RearLightBrightness );

			BrakeLightGlowMaterial.SetColor( ColorPropertyID, col );
		}

		if ( HeadLightMaterial != null )
		{
			HeadLightMaterial.SetVector( EmissiveMasksPropertyID, new Vector4( MainLightTimer, 0, 0, 0 ) );
		}

		if ( HeadLightGlowMaterial != null )
		{
			Color col = HeadLightGlowColor;
			// The head glow alpha is the base alpha scaled by the main timer.
			col.a *= MainLightTimer;

			HeadLightGlowMaterial.SetColor( ColorPropertyID, col );
		}

		if ( BrakeLightOnlyGlows != null )
		{
			// Brake-only glows stay enabled until the timer reaches exactly zero, so they remain
			// visible through the whole fade-out.
			bool brakeLightGlowVisible = BrakeLightTimer > 0.0f;
			for ( int i = 0; i < BrakeLightOnlyGlows.Count; ++i )
			{
				BrakeLightOnlyGlows[ i ].enabled = brakeLightGlowVisible;
			}
		}

		if ( CarShadow != null )
		{
			// The shadow receives the requested on/off state, not the faded timers.
			CarShadow.SetCarGlowVisibility( mainLightsOn, brakeLightsOn );
		}
	}

	/// <summary>
	/// Clones the material and swaps the clone onto every body renderer using the original,
	/// including inactive ones. A name containing "badge" also swaps it on the spoke renderers and
	/// gives it the badge render queue.
	/// </summary>
	private Material DuplicateBodyMaterial( Material oldMat )
	{
		Material newMat = Instantiate( oldMat );
		MeshRenderer[] renderers = VisualBodyTransform.GetComponentsInChildren< MeshRenderer >( true );
		foreach ( MeshRenderer eachRenderer in renderers )
		{
			ReplaceMaterial( eachRenderer, oldMat, newMat );
		}

		// Requires the spoke renderer lists, which FindOriginalMaterials builds before
		// DuplicateMaterials runs.
		if ( oldMat.name.ToLower().Contains( "badge" ) )
		{
			for ( int wheelIndex = 0; wheelIndex < CarWheel.Count; ++wheelIndex )
			{
				ReplaceMaterial( WheelSpokeMeshRenderers[ wheelIndex ], oldMat, newMat );
				ReplaceMaterial( WheelSpokeBlurredMeshRenderers[ wheelIndex ], oldMat, newMat );
			}
			newMat.renderQueue = BadgeRenderQueue;
		}

		return newMat;
	}

	/// <summary>
	/// Clones a wheel-related material for one axle and swaps it onto that axle's left and right
	/// renderers. When forceAlpha is set it switches to standard alpha blending with depth writes
	/// off and the blended queue; otherwise it uses the opaque wheel queue.
	/// </summary>
	private Material DuplicateWheelMaterial( Material oldMat, MeshRenderer leftRenderer, MeshRenderer rightRenderer, bool forceAlpha )
	{
		Material newMat = Instantiate( oldMat );
		ReplaceMaterial( leftRenderer, oldMat, newMat );
		ReplaceMaterial( rightRenderer, oldMat, newMat );

		if ( forceAlpha )
		{
			newMat.SetInt( WheelSourceColourBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.SrcAlpha );
			newMat.SetInt( WheelDestColourBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha );
			newMat.SetInt( WheelSourceAlphaBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.SrcAlpha );
			newMat.SetInt( WheelDestAlphaBlendPropertyID, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha );
			newMat.SetInt( WheelZWritePropertyID, 0 );
		}

		// This sets the queue on every copy, so the opaque copies also get the wheel queue.
		newMat.renderQueue = !forceAlpha ? OpaqueWheelRenderQueue : AlphaWheelRenderQueue;

		return newMat;
	}

	/// <summary>
	/// Unity returns a copy of sharedMaterials, so the edited array must be assigned back. That is
	/// done only when some slot actually changed. Every changed slot is pushed onto the undo stack.
	/// A null renderer is ignored.
	/// </summary>
	private void ReplaceMaterial( MeshRenderer renderer, Material oldMat, Material newMat )
	{
		if ( renderer != null )
		{
			bool addUndo = false;
			Material[] materials = renderer.sharedMaterials;

			for ( int i = 0; i < materials.Length; ++i )
			{
				if ( materials[ i ] == oldMat )
				{
					materials[ i ] = newMat;

					DuplicateMaterialsUndoList.Push( new DuplicateMaterialUndo( renderer, i, oldMat ) );
					addUndo = true;
				}
			}

			if ( addUndo )
			{
				renderer.sharedMaterials = materials;
			}
		}
	}

	/// <summary>
	/// Builds one merged proxy mesh from the active body meshes and parents it to this object. It
	/// builds a second proxy from the rear-right wheel and its blurred spokes, shared by all four
	/// wheels. It needs FindActiveMeshesAndMaterials to have run.
	/// </summary>
	private void CreateDepthProxies()
	{
		var tmr = Stopwatch.StartNew();

		Material bodyMat = Resources.Load( "DepthProxyMatCarBody" ) as Material;
		Material wheelMat = Resources.Load( "DepthProxyMat" ) as Material;

		BodyDepthProxyMesh = CreateDepthProxyMesh( ActiveBodyMeshes );
		// The body proxy is not a child of the body. UpdateDepthProxies copies the body pose onto
		// it every LateUpdate.
		BodyDepthProxy = CreateDepthProxyObject( transform, BodyDepthProxyMesh, bodyMat );
		
		{
			// Wheel proxies are only built when the rear-right wheel exists.
			if ( WheelMeshes[ CarWheel.RearRight ] != null )
			{
				List<Mesh> wheelMeshes = new List<Mesh>();

			
				MeshFilter wheelMeshFilter = WheelMeshes[ CarWheel.RearRight ].GetComponent< MeshFilter >();
				if ( wheelMeshFilter != null && wheelMeshFilter.sharedMesh != null )
				{
					wheelMeshes.Add( wheelMeshFilter.sharedMesh );
				}

				if ( WheelSpokeBlurredMeshRenderers[ CarWheel.RearRight ] != null )
				{
					MeshFilter spokeMesh = WheelSpokeBlurredMeshRenderers[ CarWheel.RearRight ].GetComponent< MeshFilter >();
					if ( spokeMesh != null && spokeMesh.sharedMesh != null )
					{
						wheelMeshes.Add( spokeMesh.sharedMesh );
					}
				}

				// Built once and shared by all four wheel proxies.
				WheelDepthProxyMesh = CreateDepthProxyMesh( wheelMeshes );

				WheelDepthProxies = new GameObject[ 4 ];
				for ( int i = 0; i < CarWheel.Count; ++i )
				{
					// Each wheel proxy is a child of its wheel mesh, so it follows that wheel's
					// position and spin without extra work.
					WheelDepthProxies[ i ] = CreateDepthProxyObject( WheelMeshes[ i ].transform, WheelDepthProxyMesh, wheelMat );
				}
			}
		}
	}

	private GameObject CreateDepthProxyObject( Transform parent, Mesh mesh, Material mat )
	{
		GameObject proxyObj = new GameObject( "DepthProxy" );
		proxyObj.transform.parent = parent;
		// The proxy goes on its own layer, so only the intended cameras render it.
		proxyObj.layer = RaycastMask.GetLayer( eLayers.RenderToDepthProxy );

		// Zero local pose places the proxy exactly on its parent.
		proxyObj.transform.localPosition = Vector3.zero;
		proxyObj.transform.localRotation = Quaternion.identity;

		MeshRenderer renderer = proxyObj.AddComponent< MeshRenderer >();
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		renderer.receiveShadows = false;
		renderer.sharedMaterial = mat;
		renderer.useLightProbes = false;
		renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

		MeshFilter filter = proxyObj.AddComponent< MeshFilter >();
		filter.sharedMesh = mesh;

		return proxyObj;
	}

	/// <summary>
	/// Welds the meshes into one position-only mesh in two passes. The first pass gives each
	/// distinct position an index in first-seen order and counts indices; the second rewrites every
	/// triangle with those indices. Normals and UVs are dropped.
	/// </summary>
	private Mesh CreateDepthProxyMesh( List<Mesh> meshes )
	{
		// Get count of unique vertices
		uint vertexCount = 0, triangleCount = 0;
		// Positions must match exactly to weld. For example, a quad stored as six corners with
		// split normals collapses to four vertices.
		Dictionary<Vector3, int> vertexIndices = new Dictionary<Vector3, int>();
		foreach ( Mesh eachMesh in meshes )
		{
			var vertices = eachMesh.vertices;
			var indices = eachMesh.triangles;

			// Only vertices referenced by triangles are kept, so unused vertices are dropped.
			for ( int i = 0; i < indices.Length; ++i )
			{
				Vector3 vert = vertices[ indices[ i ] ];
				if ( !vertexIndices.ContainsKey( vert ) )
				{
					vertexIndices.Add( vert, (int)vertexCount++ );
				}
			}

			// The index count across all meshes sizes the triangle array for the second pass.
			triangleCount += (uint)indices.Length;
		}

		// Build triangles from the vertex indices
		int[] triangles = new int[ triangleCount ];

		// The count is reused as the write cursor into the triangle array.
		triangleCount = 0;
		foreach ( Mesh eachMesh in meshes )
		{
			var vertices = eachMesh.vertices;
			var indices = eachMesh.triangles;

			// Mesh.triangles includes every submesh, so each mesh is flattened into a single index
			// list.
			for ( int i = 0; i < indices.Length; i += 3 )
			{
				Vector3 vert1 = vertices[ indices[ i ] ];
				Vector3 vert2 = vertices[ indices[ i + 1 ] ];
				Vector3 vert3 = vertices[ indices[ i + 2 ] ];

				int index1 = vertexIndices[ vert1 ];
				int index2 = vertexIndices[ vert2 ];
				int index3 = vertexIndices[ vert3 ];

				triangles[ triangleCount++ ] = index1;
				triangles[ triangleCount++ ] = index2;
				triangles[ triangleCount++ ] = index3;
			}
		}

		// Each position is written at the index it was given in the first pass, so the triangles
		// point at the right vertices.
		Vector3[] uniqueVertices = new Vector3[ vertexCount ];
		foreach ( KeyValuePair<Vector3, int> entry in vertexIndices )
		{
			uniqueVertices[ entry.Value ] = entry.Key;
		}

		Mesh newMesh = new Mesh();
		newMesh.vertices = uniqueVertices;
		newMesh.triangles = triangles;

		// Bounds are recalculated because only vertices and triangles were set.
		newMesh.RecalculateBounds();

		return newMesh;
	}

	// Colliders are only added to the depth proxies when they are required
	public void AddDepthProxyMeshColliders()
	{
		// If the body proxy already has a collider, nothing is added, so repeated calls do not
		// stack colliders on any proxy.
		if ( BodyDepthProxy != null && BodyDepthProxy.GetComponent< MeshCollider >() == null )
		{
			BodyDepthProxy.AddComponent< MeshCollider >();

			if ( WheelDepthProxies != null )
			{
				for ( int i = 0; i < CarWheel.Count; ++i )
				{
					if ( WheelDepthProxies[ i ] != null )
					{
						WheelDepthProxies[ i ].AddComponent< MeshCollider >();
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes the mesh colliders from the body and wheel proxies. Destroy takes effect at the end
	/// of the frame, so calling AddDepthProxyMeshColliders in the same frame still finds the old
	/// body collider and adds nothing.
	/// </summary>
	public void RemoveDepthProxyMeshColliders()
	{
		if ( BodyDepthProxy != null )
		{
			MeshCollider meshCollider = BodyDepthProxy.GetComponent< MeshCollider >();
			if ( meshCollider != null )
			{
				Destroy( meshCollider );
			}
		}

		if ( WheelDepthProxies != null )
		{
			for ( int i = 0; i < CarWheel.Count; ++i )
			{
				if ( WheelDepthProxies[ i ] != null )
				{
					MeshCollider meshCollider = WheelDepthProxies[ i ].GetComponent< MeshCollider >();
					if ( meshCollider != null )
					{
						Destroy( meshCollider );
					}
				}
			}
		}
	}

	/// <summary>
	/// Copies the body's world pose onto the body proxy. Wheel proxies need no update because they
	/// are children of the wheels.
	/// </summary>
	public void UpdateDepthProxies()
	{
		if ( BodyDepthProxy != null )
		{
			BodyDepthProxy.transform.position = VisualBodyTransform.position;
			BodyDepthProxy.transform.rotation = VisualBodyTransform.rotation;
		}
	}

	/// <summary>
	/// Releases the proxy meshes and objects built by CreateDepthProxies. The fields keep their
	/// references afterwards.
	/// </summary>
	private void DestroyDepthProxies()
	{
		if ( BodyDepthProxyMesh != null )
		{
			BodyDepthProxyMesh.DestroyASAP();
		}
		if ( BodyDepthProxy != null )
		{
			BodyDepthProxy.DestroyASAP();
		}
			
		if ( WheelDepthProxyMesh != null )
		{
			WheelDepthProxyMesh.DestroyASAP();
		}
		if ( WheelDepthProxies != null )
		{
			for ( int i = 0; i < CarWheel.Count; ++i )
			{
				WheelDepthProxies[ i ].DestroyASAP();
			}
		}
	}

	/// <summary>
	/// Applies a full variant in order. The decal texture is stored first because
	/// ApplyDecalProperties reads it. Mesh variants are then chosen and the active materials
	/// rescanned, so the window loop sees the new parts. Then come paint, windows, calipers, wheel
	/// tints, wheel offsets and camber. Finally the wheels are re-placed.
	/// </summary>
	public void ApplyVariant( CarVariant variant, string carId, CarPhysics physics, Texture2D decalTexture, int lod )
	{
		DecalTexture = decalTexture;

		// This has to run before the window loop below, because it rebuilds
		// ActiveBodyDetailMaterials.
		ApplyMeshVariants( variant, lod );

		// The default paint is always written, regardless of overrides, because
		// ApplyPaintProperties forces it for DefaultPaintMaterial.
		ApplyPaintProperties( variant, carId, variant.DefaultMaterialProperties, variant.DefaultColorProperties, default( CarVariant.PaintPropertyOverrides ), DefaultPaintMaterial );

		// Each part's values are written only if that part's overrides ask for its own material.
		// The mesh step above has already given those parts their own copy.
		ApplyPaintProperties( variant, carId, variant.DoorMaterialProperties, variant.DoorColorProperties, variant.DoorPropertyOverrides, DoorPaintMaterial );
		ApplyPaintProperties( variant, carId, variant.WingMirrorMaterialProperties, variant.WingMirrorColorProperties, variant.WingMirrorPropertyOverrides, WingMirrorPaintMaterial );
		ApplyPaintProperties( variant, carId, variant.SkirtsMaterialProperties, variant.SkirtsColorProperties, variant.SkirtPropertyOverrides, SkirtPaintMaterial );
		ApplyPaintProperties( variant, carId, variant.BootMaterialProperties, variant.BootColorProperties, variant.BootPropertyOverrides, BootPaintMaterial );
		ApplyPaintProperties( variant, carId, variant.BonnetMaterialProperties, variant.BonnetColorProperties, variant.BonnetPropertyOverrides, BonnetPaintMaterial );
		ApplyPaintProperties( variant, carId, variant.RoofMaterialProperties, variant.RoofColorProperties, variant.RoofPropertyOverrides, RoofPaintMaterial );
		ApplyPaintProperties( variant, carId, variant.SpoilerMaterialProperties, variant.SpoilerColorProperties, variant.SpoilerPropertyOverrides, SpoilerPaintMaterial );

		ApplyPaintProperties( variant, carId, variant.FrontBumperMaterialProperties, variant.FrontBumperColorProperties, variant.FrontBumperPropertyOverrides, FrontBumperPaintMaterial );
		ApplyPaintProperties( variant, carId, variant.RearBumperMaterialProperties, variant.RearBumperColorProperties, variant.RearBumperPropertyOverrides, RearBumperPaintMaterial );
		ApplyPaintProperties( variant, carId, variant.FrontWingMaterialProperties, variant.FrontWingColorProperties, variant.FrontWingPropertyOverrides, FrontWingPaintMaterial );
		ApplyPaintProperties( variant, carId, variant.RearWingMaterialProperties, variant.RearWingColorProperties, variant.RearWingPropertyOverrides, RearWingPaintMaterial );

		eShaderType shaderType;

		foreach ( Material eachMat in ActiveBodyDetailMaterials )
		{
			shaderType = GetDetailShaderType( eachMat );

			// Only window detail materials get decal and tint values here.
			if ( shaderType == eShaderType.WINDOW )
			{
				ApplyDecalProperties( variant, false, eachMat );

				Vector4 specColor = ToLinear( variant.WindowBaseColors.SpecColor );
				// The diffuse is darkened by the specular strength so diffuse plus specular does
				// not exceed the incoming light.
				Color energyDiff = EnergyConserve( ToLinear( variant.WindowBaseColors.DiffuseColor ), specColor );
				eachMat.SetColor( "_DiffuseColor0", energyDiff );
				eachMat.SetColor( "_SpecColor0", specColor );
				eachMat.SetFloat( "_Roughness", variant.WindowBaseColors.Roughness );

				var specColor1 = ToLinear( variant.WindowColors1.SpecColor );
				var specColor2 = ToLinear( variant.WindowColors2.SpecColor );
				var specColor3 = ToLinear( variant.WindowColors3.SpecColor );

				var energyDiff1 = EnergyConserve( ToLinear( variant.WindowColors1.DiffuseColor ), specColor1 );
				var energyDiff2 = EnergyConserve( ToLinear( variant.WindowColors2.DiffuseColor ), specColor2 );
				var energyDiff3 = EnergyConserve( ToLinear( variant.WindowColors3.DiffuseColor ), specColor3 );

				var roughnesses = new Vector3( variant.WindowColors1.Roughness, variant.WindowColors2.Roughness, variant.WindowColors3.Roughness );

				// Window tint opacity is all on or all off, following EnableWindowColors.
				var windowOpacities = new Vector3( variant.EnableWindowColors ? 1.0f : 0.0f, variant.EnableWindowColors ? 1.0f : 0.0f, variant.EnableWindowColors ? 1.0f : 0.0f );
				ApplyTripleTintProperties( eachMat, variant.WindowTripleColors, energyDiff1, energyDiff2, energyDiff3, specColor1, specColor2, specColor3, roughnesses, windowOpacities );
				ApplyTripleTintProperties( eachMat, variant.WindowTripleColors, energyDiff1, energyDiff2, energyDiff3, specColor1, specColor2, specColor3, roughnesses, windowOpacities );
				ApplyTripleTintProperties( eachMat, variant.WindowTripleColors, energyDiff1, energyDiff2, energyDiff3, specColor1, specColor2, specColor3, roughnesses, windowOpacities );
			}
		}

		if ( BrakeCaliperMaterial != null )
		{
			ApplyBrakeCaliperProperties( variant, BrakeCaliperMaterial );
		}

		// Wheel tints are always fully opaque.
		Vector3 wheelOpacities = new Vector3( 1.0f, 1.0f, 1.0f );

		var frontSpecColor1 = ToLinear( variant.FrontWheelColors1.SpecColor );
		var frontSpecColor2 = ToLinear( variant.FrontWheelColors2.SpecColor );
		var frontSpecColor3 = ToLinear( variant.FrontWheelColors3.SpecColor );

		var frontEnergyDiff1 = EnergyConserve( ToLinear( variant.FrontWheelColors1.DiffuseColor ), frontSpecColor1 );
		var frontEnergyDiff2 = EnergyConserve( ToLinear( variant.FrontWheelColors2.DiffuseColor ), frontSpecColor2 );
		var frontEnergyDiff3 = EnergyConserve( ToLinear( variant.FrontWheelColors3.DiffuseColor ), frontSpecColor3 );
		var frontRoughnesses = new Vector3( variant.FrontWheelColors1.Roughness, variant.FrontWheelColors2.Roughness, variant.FrontWheelColors3.Roughness );
		ApplyTripleTintProperties( FrontWheelMaterial, variant.FrontWheelTripleColors, frontEnergyDiff1, frontEnergyDiff2, frontEnergyDiff3, frontSpecColor1, frontSpecColor2, frontSpecColor3, frontRoughnesses, wheelOpacities );
		ApplyTripleTintProperties( FrontWheelSpokesMaterial, variant.FrontWheelTripleColors, frontEnergyDiff1, frontEnergyDiff2, frontEnergyDiff3, frontSpecColor1, frontSpecColor2, frontSpecColor3, frontRoughnesses, wheelOpacities );
		ApplyTripleTintProperties( FrontWheelSpokesBlurredMaterial, variant.FrontWheelTripleColors, frontEnergyDiff1, frontEnergyDiff2, frontEnergyDiff3, frontSpecColor1, frontSpecColor2, frontSpecColor3, frontRoughnesses, wheelOpacities );

		{
			var specColor1 = ToLinear( variant.RearWheelColors1.SpecColor );
			var specColor2 = ToLinear( variant.RearWheelColors2.SpecColor );
			var specColor3 = ToLinear( variant.RearWheelColors3.SpecColor );

			var energyDiff1 = EnergyConserve( ToLinear( variant.RearWheelColors1.DiffuseColor ), specColor1 );
			var energyDiff2 = EnergyConserve( ToLinear( variant.RearWheelColors2.DiffuseColor ), specColor2 );
			var energyDiff3 = EnergyConserve( ToLinear( variant.RearWheelColors3.DiffuseColor ), specColor3 );
			var roughnesses = new Vector3( variant.RearWheelColors1.Roughness, variant.RearWheelColors2.Roughness, variant.RearWheelColors3.Roughness );

			// Without SeparateWheelColors, the rear wheels reuse the front colours, so both axles
			// match.
			bool tripleCols = variant.SeparateWheelColors ? variant.RearWheelTripleColors : variant.FrontWheelTripleColors;
			var diffCols1 = variant.SeparateWheelColors ? energyDiff1 : frontEnergyDiff1;
			var diffCols2 = variant.SeparateWheelColors ? energyDiff2 : frontEnergyDiff2;
			var diffCols3 = variant.SeparateWheelColors ? energyDiff3 : frontEnergyDiff3;
			var specCols1 = variant.SeparateWheelColors ? specColor1 : frontSpecColor1;
			var specCols2 = variant.SeparateWheelColors ? specColor2 : frontSpecColor2;
			var specCols3 = variant.SeparateWheelColors ? specColor3 : frontSpecColor3;
			var rough = variant.SeparateWheelColors ? roughnesses : frontRoughnesses;

			ApplyTripleTintProperties( RearWheelMaterial, tripleCols, diffCols1, diffCols2, diffCols3, specCols1, specCols2, specCols3, rough, wheelOpacities );
			ApplyTripleTintProperties( RearWheelSpokesMaterial, tripleCols, diffCols1, diffCols2, diffCols3, specCols1, specCols2, specCols3, rough, wheelOpacities );
			ApplyTripleTintProperties( RearWheelSpokesBlurredMaterial, tripleCols, diffCols1, diffCols2, diffCols3, specCols1, specCols2, specCols3, rough, wheelOpacities );
		}

		// The offsets go to the physics first, so the wheel update below places the meshes at the
		// new positions.
		physics.SetWheelOffsets( variant.FrontWheelOffsets, variant.RearWheelOffsets );

		FrontWheelCamber = variant.FrontWheelCamber;
		RearWheelCamber = variant.RearWheelCamber;

		// Make sure new wheel offsets are applied to the visual wheels
		UpdateVisualWheels( physics.WheelColliders, 0.0f, 0.0f, 0.0f );
	}

	/// <summary>
	/// Writes three diffuse, specular and roughness tint slots. When tripleCols is false, slot 1 is
	/// copied into all three, giving a single tint. A missing material is skipped.
	/// </summary>
	private void ApplyTripleTintProperties( Material mat, bool tripleCols, Color diffCol1, Color diffCol2, Color diffCol3, Color specCol1, Color specCol2, Color specCol3, Vector3 roughnesses, Vector3 opacities )
	{
		if ( mat != null )
		{
			if ( tripleCols )
			{
				mat.SetColor( "_DiffuseColor1", diffCol1 );
				mat.SetColor( "_DiffuseColor2", diffCol2 );
				mat.SetColor( "_DiffuseColor3", diffCol3 );
				mat.SetColor( "_SpecColor1", specCol1 );
				mat.SetColor( "_SpecColor2", specCol2 );
				mat.SetColor( "_SpecColor3", specCol3 );
				mat.SetVector( "_ColorRoughnesses", roughnesses );
			}
			else
			{
				mat.SetColor( "_DiffuseColor1", diffCol1 );
				mat.SetColor( "_DiffuseColor2", diffCol1 );
				mat.SetColor( "_DiffuseColor3", diffCol1 );
				mat.SetColor( "_SpecColor1", specCol1 );
				mat.SetColor( "_SpecColor2", specCol1 );
				mat.SetColor( "_SpecColor3", specCol1 );
				mat.SetVector( "_ColorRoughnesses", new Vector3( roughnesses.x, roughnesses.x, roughnesses.x ) );
			}

			// Opacities are written whether or not triple colours are on.
			mat.SetVector( "_ColorOpacities", opacities );
		}
	}

	/// <summary>
	/// Scales diffuse by one minus the largest specular channel, clamped at zero. For example, spec
	/// (0.2, 0.5, 0.1) and diffuse (0.8, 0.6, 0.4) give (0.4, 0.3, 0.2). Alpha is kept.
	/// </summary>
	public static Color EnergyConserve( Color diff, Color spec )
	{
		float minSpec = Mathf.Max( 1 - spec.maxColorComponent, 0 );
		return new Color( diff.r * minSpec, diff.g * minSpec, diff.b * minSpec, diff.a );
	}

	/// <summary>
	/// Writes one part's paint finish and colours. The default material is always written with the
	/// values passed in. Other parts return early unless they override the material, and they fall
	/// back to the variant defaults for finish or colours unless CustomFinish or CustomColors is
	/// set.
	/// </summary>
	private void ApplyPaintProperties( CarVariant variant, string carId, CarPaintLibrary.PaintMaterialProperties materialProperties, CarPaintLibrary.PaintColorProperties colorProperties, CarVariant.PaintPropertyOverrides propertyOverrides, Material mat )
	{
		if ( mat == null )
		{
			return;
		}

		// The default paint is recognised by reference, not by a flag.
		bool forceEap = mat == DefaultPaintMaterial;

		if ( !forceEap && !propertyOverrides.OverrideMaterial() )
		{
			return;
		}

		// Decals are set before the finish is chosen, and a part can opt out through NoDecals.
		ApplyDecalProperties( variant, propertyOverrides.NoDecals, mat );
		
		if ( !forceEap && !propertyOverrides.CustomFinish )
		{
			materialProperties = variant.DefaultMaterialProperties;
		}

		// Each listed finish enables exactly one of the three keywords. Any other enum value
		// leaves the keywords as they were.
		switch ( materialProperties.BodyMaterial )
		{
		case CarPaintLibrary.eBodyMaterial.METALLIC:
			mat.EnableKeyword( "METALLIC_PAINT" );
			mat.DisableKeyword( "GLOSS_PAINT" );
			mat.DisableKeyword( "CARBON_FIBRE" );
			break;
		case CarPaintLibrary.eBodyMaterial.GLOSS:
			mat.DisableKeyword( "METALLIC_PAINT" );
			mat.EnableKeyword( "GLOSS_PAINT" );
			mat.DisableKeyword( "CARBON_FIBRE" );				
			break;
		case CarPaintLibrary.eBodyMaterial.CARBON_FIBRE:
			mat.DisableKeyword( "METALLIC_PAINT" );
			mat.DisableKeyword( "GLOSS_PAINT" );
			mat.EnableKeyword( "CARBON_FIBRE" );
			break;
		}

		mat.SetFloat( "_PaintRoughness", materialProperties.PaintRoughness );
		mat.SetFloat( "_ClearCoatRoughness", materialProperties.ClearCoatRoughness );
		mat.SetFloat( "_ClearCoatReflectionRoughness", materialProperties.ClearCoatReflectionRoughness );

		if ( !forceEap && !propertyOverrides.CustomColors )
		{
			colorProperties = variant.DefaultColorProperties;
		}

		// Energy conserved diffuse
		Vector4 diffColorF0 = ToLinear( colorProperties.PaintDiffuseColorF0 );
		// All five paint colours are squared into linear space before the energy conservation
		// below.
		Vector4 diffColorF90 = ToLinear( colorProperties.PaintDiffuseColorF90 );
		Vector4 specColorF0 = ToLinear( colorProperties.PaintSpecColorF0 );
		Vector4 specColorF90 = ToLinear( colorProperties.PaintSpecColorF90 );
		Vector4 ccSpec = ToLinear( colorProperties.ClearCoatSpecColor );

		// The clear coat specular always counts against the diffuse. The metallic paint specular
		// is added on top only for the metallic finish.
		Vector4 eapF0SpecTotal = ccSpec;
		Vector4 eapF90SpecTotal = ccSpec;
		if ( materialProperties.BodyMaterial == CarPaintLibrary.eBodyMaterial.METALLIC )
		{
			eapF0SpecTotal += specColorF0;
			eapF90SpecTotal += specColorF90;
		}

		// For example, a metallic paint with clear coat spec 0.04 and paint spec 0.5 has its
		// diffuse scaled by 1 - 0.54 = 0.46.
		mat.SetColor( "_PaintDiffuseColorF0", EnergyConserve( diffColorF0, eapF0SpecTotal ) );
		mat.SetColor( "_PaintDiffuseColorF90", EnergyConserve( diffColorF90, eapF90SpecTotal ) );
		mat.SetFloat( "_PaintDiffuseFresnelPower", colorProperties.PaintDiffuseFresnelPower );

		mat.SetColor( "_PaintSpecColorF0", specColorF0 );
		mat.SetColor( "_PaintSpecColorF90", specColorF90 );
		mat.SetFloat( "_PaintSpecFresnelPower", colorProperties.PaintSpecFresnelPower );

		mat.SetFloat( "_FlakeNoiseScale", colorProperties.FlakeNoiseScale );
		mat.SetFloat( "_NormalMapScale", colorProperties.NormalMapScale );

		mat.SetColor( "_ClearCoatSpecColor", ccSpec );
	}

	/// <summary>
	/// Picks quad-tint or simple decals when the variant has a decal albedo and the part allows
	/// decals; otherwise both keywords are disabled. The texture, roughness, opacity and tint
	/// colours are written in every case.
	/// </summary>
	private void ApplyDecalProperties( CarVariant variant, bool noDecals, Material mat )
	{
		string decalKeyword = string.Empty;
		// An empty keyword matches no entry, so the loop below disables all decal keywords.
		if ( !string.IsNullOrEmpty( variant.DecalAlbedo ) && !noDecals )
		{
			if ( variant.DecalQuadTint )
			{
				decalKeyword = "DECALS_QUAD_TINT";
			}
			else
			{
				decalKeyword = "DECALS_SIMPLE";
			}
		}

		int i;
		for ( i = 0; i < DecalKeywords.Length; ++i )
		{
			if ( decalKeyword == DecalKeywords[ i ] )
			{
				mat.EnableKeyword( DecalKeywords[ i ] );
			}
			else
			{
				mat.DisableKeyword( DecalKeywords[ i ] );
			}
		}

		// The texture comes from the field set at the start of ApplyVariant.
		mat.SetTexture( "_Decals", DecalTexture );
		mat.SetVector( "_DecalRoughnesses", new Vector4( variant.DecalQuadTint1.Roughness, variant.DecalQuadTint2.Roughness, variant.DecalQuadTint3.Roughness, variant.DecalQuadTint4.Roughness ) );
		mat.SetVector( "_DecalOpacities", variant.DecalOpacities );

		var diff1 = ToLinear( variant.DecalQuadTint1.DiffuseColor );
		var diff2 = ToLinear( variant.DecalQuadTint2.DiffuseColor );
		var diff3 = ToLinear( variant.DecalQuadTint3.DiffuseColor );
		var diff4 = ToLinear( variant.DecalQuadTint4.DiffuseColor );
		var spec1 = ToLinear( variant.DecalQuadTint1.SpecColor );
		var spec2 = ToLinear( variant.DecalQuadTint2.SpecColor );
		var spec3 = ToLinear( variant.DecalQuadTint3.SpecColor );
		var spec4 = ToLinear( variant.DecalQuadTint4.SpecColor );

		mat.SetColor( "_DecalDiffuse1", EnergyConserve( diff1, spec1 ) );
		mat.SetColor( "_DecalDiffuse2", EnergyConserve( diff2, spec2 ) );
		mat.SetColor( "_DecalDiffuse3", EnergyConserve( diff3, spec3 ) );
		mat.SetColor( "_DecalDiffuse4", EnergyConserve( diff4, spec4 ) );
		mat.SetColor( "_DecalSpec1", spec1 );
		mat.SetColor( "_DecalSpec2", spec2 );
		mat.SetColor( "_DecalSpec3", spec3 );
		mat.SetColor( "_DecalSpec4", spec4 );
	}

	/// <summary>
	/// The caliper always uses quad-tint decals at full opacity with its own four tints. No decal
	/// texture is set here.
	/// </summary>
	private void ApplyBrakeCaliperProperties( CarVariant variant, Material mat )
	{
		string decalKeyword = "DECALS_QUAD_TINT";

		int i;
		for ( i = 0; i < DecalKeywords.Length; ++i )
		{
			if ( decalKeyword == DecalKeywords[ i ] )
			{
				mat.EnableKeyword( DecalKeywords[ i ] );
			}
			else
			{
				mat.DisableKeyword( DecalKeywords[ i ] );
			}
		}

		var roughness = new Vector4( variant.BrakeCaliperQuadTint1.Roughness, variant.BrakeCaliperQuadTint2.Roughness, variant.BrakeCaliperQuadTint3.Roughness, variant.BrakeCaliperQuadTint4.Roughness );
		mat.SetVector( "_DecalRoughnesses", roughness );
		mat.SetVector( "_DecalOpacities", Vector4.one );

		var diff1 = ToLinear( variant.BrakeCaliperQuadTint1.DiffuseColor );
		var diff2 = ToLinear( variant.BrakeCaliperQuadTint2.DiffuseColor );
		var diff3 = ToLinear( variant.BrakeCaliperQuadTint3.DiffuseColor );
		var diff4 = ToLinear( variant.BrakeCaliperQuadTint4.DiffuseColor );
		var spec1 = ToLinear( variant.BrakeCaliperQuadTint1.SpecColor );
		var spec2 = ToLinear( variant.BrakeCaliperQuadTint2.SpecColor );
		var spec3 = ToLinear( variant.BrakeCaliperQuadTint3.SpecColor );
		var spec4 = ToLinear( variant.BrakeCaliperQuadTint4.SpecColor );

		mat.SetColor( "_DecalDiffuse1", EnergyConserve( diff1, spec1 ) );
		mat.SetColor( "_DecalDiffuse2", EnergyConserve( diff2, spec2 ) );
		mat.SetColor( "_DecalDiffuse3", EnergyConserve( diff3, spec3 ) );
		mat.SetColor( "_DecalDiffuse4", EnergyConserve( diff4, spec4 ) );
		mat.SetColor( "_DecalSpec1", spec1 );
		mat.SetColor( "_DecalSpec2", spec2 );
		mat.SetColor( "_DecalSpec3", spec3 );
		mat.SetColor( "_DecalSpec4", spec4 );
	}

	/// <summary>
	/// A lod of -1 picks the highest-numbered LOD that has a Parent. The chosen LOD then gets its
	/// variants, the active meshes and materials are rescanned, and the depth proxies are rebuilt
	/// in play mode.
	/// </summary>
	private void ApplyMeshVariants( CarVariant variant, int lod )
	{
		// For example, with no Lod2 Parent but a Lod1 Parent, -1 becomes 1.
		if ( lod == -1 )
		{
			if ( Lod2MeshVariants.Parent != null )
			{
				lod = 2;
			}
			else if ( Lod1MeshVariants.Parent != null )
			{
				lod = 1;
			}
			else
			{
				lod = 0;
			}
		}

		ApplyMeshVariants( Lod0MeshVariants, variant, lod == 0 );
		ApplyMeshVariants( Lod1MeshVariants, variant, lod == 1 );
		ApplyMeshVariants( Lod2MeshVariants, variant, lod == 2 );

		// Must follow the variant switching, because it only scans active objects.
		FindActiveMeshesAndMaterials();

		// Outside play mode the proxies are left alone, so editor previews do not create them.
		if ( Application.isPlaying )
		{
			DestroyDepthProxies();
			CreateDepthProxies();
		}
	}

	/// <summary>
	/// Turns the LOD's Parent on or off. Part variants are chosen only inside the active LOD;
	/// inactive LODs keep whatever children they had.
	/// </summary>
	private void ApplyMeshVariants( LodMeshVariants lodMeshVariants, CarVariant variant, bool activeLod )
	{
		if ( lodMeshVariants.Parent != null )
		{
			lodMeshVariants.Parent.SetActive( activeLod );
		}

		if ( activeLod )
		{
			ApplyMeshVariant( variant.BaseMesh, lodMeshVariants.Bases, DefaultPaintMaterial );
			ApplyMeshVariant( variant.BadgesMesh, lodMeshVariants.Badges, DefaultPaintMaterial );

			// Parts that override the material get their own paint copy; all other parts share the
			// default copy.
			ApplyMeshVariant( variant.DoorsMesh, lodMeshVariants.Doors, variant.DoorPropertyOverrides.OverrideMaterial() ? DoorPaintMaterial : DefaultPaintMaterial );
			ApplyMeshVariant( variant.WingMirrorMesh, lodMeshVariants.WingMirrors, variant.WingMirrorPropertyOverrides.OverrideMaterial() ? WingMirrorPaintMaterial : DefaultPaintMaterial );
			ApplyMeshVariant( variant.SkirtsMesh, lodMeshVariants.Skirts, variant.SkirtPropertyOverrides.OverrideMaterial() ? SkirtPaintMaterial : DefaultPaintMaterial );
			ApplyMeshVariant( variant.BootMesh, lodMeshVariants.Boots, variant.BootPropertyOverrides.OverrideMaterial() ? BootPaintMaterial : DefaultPaintMaterial );
			ApplyMeshVariant( variant.BonnetMesh, lodMeshVariants.Bonnets, variant.BonnetPropertyOverrides.OverrideMaterial() ? BonnetPaintMaterial : DefaultPaintMaterial );
			ApplyMeshVariant( variant.RoofMesh, lodMeshVariants.Roofs, variant.RoofPropertyOverrides.OverrideMaterial() ? RoofPaintMaterial : DefaultPaintMaterial );
			ApplyMeshVariant( variant.SpoilerMesh, lodMeshVariants.Spoilers, variant.SpoilerPropertyOverrides.OverrideMaterial() ? SpoilerPaintMaterial : DefaultPaintMaterial );

			ApplyMeshVariant( variant.FrontBumperMesh, lodMeshVariants.FrontBumpers, variant.FrontBumperPropertyOverrides.OverrideMaterial() ? FrontBumperPaintMaterial : DefaultPaintMaterial );
			ApplyMeshVariant( variant.RearBumperMesh, lodMeshVariants.RearBumpers, variant.RearBumperPropertyOverrides.OverrideMaterial() ? RearBumperPaintMaterial : DefaultPaintMaterial );
			ApplyMeshVariant( variant.FrontWingMesh, lodMeshVariants.FrontWings, variant.FrontWingPropertyOverrides.OverrideMaterial() ? FrontWingPaintMaterial : DefaultPaintMaterial );
			ApplyMeshVariant( variant.RearWingsMesh, lodMeshVariants.RearWings, variant.RearWingPropertyOverrides.OverrideMaterial() ? RearWingPaintMaterial : DefaultPaintMaterial );
		}
	}

	/// <summary>
	/// Activates only the variant whose name equals meshName and deactivates the others. An empty
	/// name means the first entry. If nothing matches, every variant is hidden. The chosen
	/// variant's paint slots get the given material.
	/// </summary>
	private void ApplyMeshVariant( string meshName, List<GameObject> variants, Material paintMaterial )
	{
		// The first entry is used only when it is not null.
		if ( meshName == string.Empty && variants.Count > 0 && variants[ 0 ] != null )
		{
			meshName = variants[ 0 ].name;
		}

		foreach ( GameObject variant in variants )
		{
			if ( variant == null )
			{
				continue;
			}

			// The match is exact and case-sensitive. Two entries with the same name would both be
			// switched on.
			bool selected = variant.name == meshName;
			variant.SetActive( selected );

			if ( !selected )
			{
				continue;
			}

			// The selected variant is expected to have a MeshRenderer on the same object.
			MeshRenderer renderer = variant.GetComponent<MeshRenderer>(); 
			Material[] materials = renderer.sharedMaterials;

			// Update sharedMaterials
			for ( int k = 0, kLength = materials.Length; k < kLength; ++k )
			{
				Material mat = materials[ k ];
				if ( mat == null )
				{
					Debug.LogWarning( "Null material at index {0} for {1}", k, ValueUtils.ToString( renderer ) );
					continue;
				}

				string shaderName = mat.shader.name;
				// Paint slots are found by shader name. The copies keep the original shader, so a
				// later call still recognises a slot that already holds a copy.
				if ( shaderName.Contains( "Car Paint" ) )
				{
					materials[ k ] = paintMaterial;
				}
			}

			// The edited array is assigned back because sharedMaterials returns a copy.
			renderer.sharedMaterials = materials;
		}
	}

	/// <summary>
	/// Returns the first keyword that is enabled, in a fixed order, or DEFAULT if none is. For
	/// example, a material with both LIGHT and WINDOW enabled counts as LIGHT.
	/// </summary>
	public static eShaderType GetDetailShaderType( Material mat )
	{
		eShaderType type = eShaderType.DEFAULT;

		if ( mat.IsKeywordEnabled( "TYRE" ) )
		{
			type = eShaderType.TYRE;
		}
		else if ( mat.IsKeywordEnabled( "WHEEL" ) )
		{
			type = eShaderType.WHEEL;
		}
		else if ( mat.IsKeywordEnabled( "BADGE" ) )
		{
			type = eShaderType.BADGE;
		}
		else if ( mat.IsKeywordEnabled( "LIGHT" ) )
		{
			type = eShaderType.LIGHT;
		}
		else if ( mat.IsKeywordEnabled( "LIGHT_GLASS" ) )
		{
			type = eShaderType.LIGHT_GLASS;
		}
		else if ( mat.IsKeywordEnabled( "WINDOW" ) )
		{
			type = eShaderType.WINDOW;
		}
		else if ( mat.IsKeywordEnabled( "CARBON_FIBRE" ) )
		{
			type = eShaderType.CARBON_FIBRE;
		}
		else if ( mat.IsKeywordEnabled( "BRAKE_CALIPER" ) )
		{
			type = eShaderType.BRAKE_CALIPER;
		}

		return type;
	}
}
