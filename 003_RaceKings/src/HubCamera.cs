using UnityEngine;

// The hub's orbit camera around the player's car: one finger orbits, two fingers zoom (and pan, when allowed),
// the motion eases out by a damping filter. Screens take the controls (dealer, photo, upgrades) or switch it off.
[RequireComponent(typeof(Camera))]
public partial class HubCamera : MonoBehaviour
{
	private const float ReferenceFrameRate = 60f;
	private const float ReferenceDpi = 326f;

	public Transform Target;
	public Transform DealerCameraPos;
	public LayerMask CarCollisionLayerMask;
	public float FovZoomDefault = 40f;
	[SerializeField] private float FovZoomMin = 20f;
	[SerializeField] private float FovZoomMax = 60f;
	[SerializeField] private float OrbitForce = 0.3f;
	[SerializeField] private float ZoomForce = 0.05f;
	[SerializeField] private float PanForce = 0.01f;
	[SerializeField] private float MotionDamping = 0.9f;
	[SerializeField] private float MinPitch = 2f;
	[SerializeField] private float MaxPitch = 60f;

	public Camera Camera { get; private set; }
	public Vector3 DefaultCameraPos { get; private set; }
	public bool ControlsEnabled { get; set; }
	public bool CameraZoomingEnabled { get; set; }
	public bool CameraPanningEnabled { get; set; }
	public bool SwitchedFromHubscreenToDealer { get; set; }
	// the area of the screen (0..1 each way) that drags have to start in
	public Rect TouchExtents { get; set; }
	public float PPIScale { get; private set; }

	private Vector2 OrbitVelocity;
	private float ZoomVelocity;
	private Vector2 PanVelocity;
	private bool Dragging;

	private void Awake()
	{
		Camera = GetComponent<Camera>();
		DefaultCameraPos = transform.position;
		TouchExtents = new Rect(0f, 0f, 1f, 1f);
		PPIScale = ReferenceDpi / Mathf.Max(Screen.dpi, 1f);
		ControlsEnabled = true;
		CameraZoomingEnabled = true;
	}

	public static float GetTimeAdjustedFilterDamping(float damping)
	{
		return Mathf.Pow(damping, Time.deltaTime * ReferenceFrameRate);
	}

	public static void EnableCamera(bool enable)
	{
		HubCamera hubCamera = FindObjectOfType<HubCamera>();
		if (hubCamera != null)
		{
			hubCamera.Enable(enable);
		}
	}

	public void Enable(bool enable)
	{
		Camera.enabled = enable;
		enabled = enable;
	}

	public void SetPosition(Vector3 position)
	{
		transform.position = position;
		LookAtTarget();
	}

	public void ResetMotion()
	{
		OrbitVelocity = Vector2.zero;
		ZoomVelocity = 0f;
		PanVelocity = Vector2.zero;
		Dragging = false;
	}

	public void ResetRollRotation()
	{
		Vector3 euler = transform.rotation.eulerAngles;
		transform.rotation = Quaternion.Euler(euler.x, euler.y, 0f);
	}

	public void ResetCamera()
	{
		ResetMotion();
		Camera.fieldOfView = FovZoomDefault;
		SetPosition(DefaultCameraPos);
	}

	private void Update()
	{
		Vector2 orbitForce = Vector2.zero;
		float zoomForce = 0f;
		Vector2 panForce = Vector2.zero;

		if (ControlsEnabled)
		{
			ReadTouches(ref orbitForce, ref zoomForce, ref panForce);
		}

		float damping = GetTimeAdjustedFilterDamping(MotionDamping);
		OrbitVelocity = OrbitVelocity * damping + orbitForce * (1f - damping);
		ZoomVelocity = ZoomVelocity * damping + zoomForce * (1f - damping);
		PanVelocity = PanVelocity * damping + panForce * (1f - damping);

		if (Target == null)
		{
			return;
		}

		Vector3 offset = transform.position - Target.position;
		Vector3 euler = Quaternion.LookRotation(-offset).eulerAngles;
		float pitch = Mathf.Clamp(((euler.x > 180f) ? euler.x - 360f : euler.x) - OrbitVelocity.y, MinPitch, MaxPitch);
		float yaw = euler.y + OrbitVelocity.x;
		transform.position = Target.position + Quaternion.Euler(pitch, yaw, 0f) * (Vector3.back * offset.magnitude);

		if (ZoomVelocity != 0f)
		{
			Camera.fieldOfView = Mathf.Clamp(Camera.fieldOfView - ZoomVelocity, FovZoomMin, FovZoomMax);
		}
		if (PanVelocity != Vector2.zero)
		{
			Vector3 pan = transform.right * -PanVelocity.x + transform.up * -PanVelocity.y;
			Target.position += pan;
			transform.position += pan;
		}
		LookAtTarget();
	}

	private void ReadTouches(ref Vector2 orbitForce, ref float zoomForce, ref Vector2 panForce)
	{
		int touchCount = Input.touchCount;
		if (touchCount == 0)
		{
			Dragging = false;
			return;
		}

		Touch first = Input.GetTouch(0);
		if (first.phase == TouchPhase.Began)
		{
			Vector2 viewport = new Vector2(first.position.x / Screen.width, first.position.y / Screen.height);
			Dragging = TouchExtents.Contains(viewport);
		}
		if (!Dragging)
		{
			return;
		}

		if (touchCount == 1)
		{
			orbitForce = first.deltaPosition * PPIScale * OrbitForce / Mathf.Max(Time.deltaTime * ReferenceFrameRate, 0.0001f);
			return;
		}

		Touch second = Input.GetTouch(1);
		if (CameraZoomingEnabled)
		{
			float distance = (first.position - second.position).magnitude;
			float lastDistance = ((first.position - first.deltaPosition) - (second.position - second.deltaPosition)).magnitude;
			zoomForce = (distance - lastDistance) * PPIScale * ZoomForce;
		}
		if (CameraPanningEnabled)
		{
			panForce = (first.deltaPosition + second.deltaPosition) * 0.5f * PPIScale * PanForce;
		}
	}

	private void LookAtTarget()
	{
		if (Target != null)
		{
			transform.rotation = Quaternion.LookRotation(Target.position - transform.position);
		}
	}
}
