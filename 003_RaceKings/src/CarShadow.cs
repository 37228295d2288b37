/*
 * Keeps a shadow quad and two optional glow quads lying on the ground under a car. Start records
 * the shadow's local offset and may build front and rear glow quads sized from the parent's
 * capsule collider. It then calls LateUpdate once so everything is placed before the first frame.
 * Each LateUpdate casts three downward rays (centre, front, rear) near the RigidBody transform,
 * eases the matching surface normal toward each hit normal, and sets rotation and position from
 * the result. DistToFloor is shared state that each ray overwrites in turn.
 */
using System;

using UnityEngine;

/*
 * Need to call LateUpdate to set the correct position of the shadow
 */
[Serializable]
public class CarShadow : MonoBehaviour
{
    public Transform RigidBody;
    /// <summary>
    /// Negative by default, so the centre ray starts 0.25 above the body, and the hit distance is
    /// corrected back by the same amount.
    /// </summary>
    public float RayOffset = -0.25f;

    private Vector3 GlowFrontPosition = new Vector3(0.0f, 0.2f, 5f);
    private Vector3 GlowRearPosition = new Vector3(0.0f, 0.02f, -3.586f);

    private Vector3 GlowFrontScale = new Vector3(3.28f, -6.5f, 1f);
    private Vector3 GlowRearScale = new Vector3(3.17f, 2.9f, 1f);

    private Vector3 NormalFront = Vector3.up;
    private Vector3 NormalRear = Vector3.up;

    private Vector3 StartPosition;
    private float DistToFloor;
    private Vector3 Normal;
    private int RaycastLayerMask;

	private GameObject FrontGlowGO;
	private GameObject RearGlowGO;

	[NonSerialized]
	public bool InstantiateGlows = true;

    void Start()
    {
        StartPosition = transform.localPosition;
        DistToFloor = 1.0f;
        Normal = Vector3.up;
        RaycastLayerMask = RaycastMask.GetMask(eLayers.Car);

        if(InstantiateGlows && !TakeEventTileScreenshots.Active)
        {
            if (FrontGlowGO == null || RearGlowGO == null)
            {
                CapsuleCollider c = transform.parent.GetComponentInChildren<CapsuleCollider>();

                // Pushes the front glow just past the capsule's front end: half the capsule height
                // plus half the quad's length. With height 4, z = 2 + 3.25 = 5.25.
                float newCFrontZ = (c.height / 2) + Mathf.Abs(GlowFrontScale.y / 2);
                GlowFrontPosition = new Vector3(GlowFrontPosition.x, GlowFrontPosition.y, newCFrontZ);

                // Mirror of the front case, pulled 0.25 back toward the car: with height 4, z =
                // -(2 + 1.45) + 0.25 = -3.2.
                float newCRearZ = (-1) * ((c.height / 2) + Mathf.Abs(GlowRearScale.y / 2)) + 0.25f;
                GlowRearPosition = new Vector3(GlowRearPosition.x, GlowRearPosition.y, newCRearZ);


                FrontGlowGO = GameObject.CreatePrimitive(PrimitiveType.Quad);
                FrontGlowGO.name = "FrontGlow";
                RearGlowGO = GameObject.CreatePrimitive(PrimitiveType.Quad);
                RearGlowGO.name = "RearGlow";

                FrontGlowGO.transform.parent = transform.parent;
                RearGlowGO.transform.parent = transform.parent;

                FrontGlowGO.transform.localPosition = GlowFrontPosition;
                RearGlowGO.transform.localPosition = GlowRearPosition;

                FrontGlowGO.transform.localScale = GlowFrontScale;
                RearGlowGO.transform.localScale = GlowRearScale;

                MeshRenderer frontRenderer = FrontGlowGO.GetComponent<MeshRenderer>();
                MeshRenderer rearRenderer = RearGlowGO.GetComponent<MeshRenderer>();

                frontRenderer.material = new Material(Shader.Find("Drift/Car Ground Illumination"));
                rearRenderer.material = new Material(Shader.Find("Drift/Car Ground Illumination"));

                frontRenderer.material.color = new Color(53f / 255f, 65f / 255f, 68F / 255f, 10f / 255f);
                frontRenderer.material.mainTexture = Resources.Load<Texture>("GroundGlow");
                rearRenderer.material.color = new Color(53f / 255f, 0f / 255f, 0f / 255f, 7f / 255f);
                rearRenderer.material.mainTexture = Resources.Load<Texture>("GroundGlow");

                // CreatePrimitive adds a MeshCollider to each quad; removing it keeps the glows
                // from being hit by physics queries.
                Destroy(FrontGlowGO.GetComponent<MeshCollider>());
                Destroy(RearGlowGO.GetComponent<MeshCollider>());
            }
        }

        LateUpdate();
    }
    
    void LateUpdate()
    {
		PhaseTimer.UpdateStart("CarShadow");

		RaycastHit hit;
        bool hitFloor = Physics.Raycast(RigidBody.position - new Vector3(0.0f, RayOffset, 0.0f), -Vector3.up, out hit, 20.0f, RaycastLayerMask);
        if (hitFloor == true)
        {
            // With the default RayOffset of -0.25, a hit 1.25 below the ray origin gives
            // DistToFloor 1.0, the drop from the body position to the floor.
            DistToFloor = hit.distance + RayOffset;
            // Frame-rate-dependent easing: at 60 fps t is about 0.17, so the normal moves about a
            // sixth of the way each frame, and a frame of 0.1 s or longer snaps it. On a miss, the
            // previous DistToFloor and normal are kept.
            float t = Mathf.Min(10f * Time.deltaTime, 1f);
            Normal = Vector3.Slerp(Normal, hit.normal, t);
        }
        Vector3 tangent = Vector3.Cross(RigidBody.right, Normal);
        tangent.Normalize();
        // Unity's built-in quad faces along its negative Z, so pointing forward into the ground
        // leaves the visible side facing up along Normal. The quad's up axis follows the car's
        // heading, kept perpendicular to the normal.
        transform.rotation = Quaternion.LookRotation(-Normal, tangent);

        // The x and z offsets from StartPosition are added in world axes, and the height lands
        // 0.05 above the floor hit: 0.95 below the body when DistToFloor is 1.0.
        transform.position = RigidBody.position + new Vector3(StartPosition.x,
                                                              -DistToFloor + 0.05f,
                                                              StartPosition.z);
		PhaseTimer.UpdateStop("CarShadow");

		PhaseTimer.UpdateStart("CarGroundglow");
		hitFloor = false;
		// The origin sits GlowFrontPosition.z ahead, turned by a rotation built from the body's
		// forward and world up. With the default RayOffset it also starts 0.25 above the body,
		// matching the centre ray.
		hitFloor = Physics.Raycast(RigidBody.position +
									Quaternion.LookRotation(RigidBody.forward, Vector3.up) *
									new Vector3(0.0f, -RayOffset, GlowFrontPosition.z),
								  -Vector3.up, out hit, 20.0f, RaycastLayerMask);

		if (hitFloor == true)
		{
			DistToFloor = hit.distance + RayOffset;
			float t = Mathf.Min(10f * Time.deltaTime, 1f);
			NormalFront = Vector3.Slerp(NormalFront, hit.normal, t);
		}
		tangent = Vector3.Cross(RigidBody.right, Normal);
		tangent.Normalize();

		// Glows are null when Start skipped them; the rays and smoothing still run.
		if (FrontGlowGO != null)
		{
			FrontGlowGO.transform.rotation = Quaternion.LookRotation(-NormalFront, tangent);

			FrontGlowGO.transform.position = RigidBody.position +
											 Quaternion.LookRotation(RigidBody.forward, Vector3.up) *
											 new Vector3(StartPosition.x, -DistToFloor + 0.05f,
														 GlowFrontPosition.z);
		}

		hitFloor = false;
		// This origin is turned by the body's full rotation, while the rear glow below is placed
		// with the forward-and-up rotation.
		hitFloor = Physics.Raycast(RigidBody.position +
									RigidBody.rotation * new Vector3(0.0f, -RayOffset, GlowRearPosition.z),
									-Vector3.up, out hit, 20.0f, RaycastLayerMask);
		if (hitFloor == true)
		{
			DistToFloor = hit.distance + RayOffset;
			float t = Mathf.Min(10f * Time.deltaTime, 1f);
			NormalRear = Vector3.Slerp(NormalRear, hit.normal, t);
		}
		tangent = Vector3.Cross(RigidBody.right, NormalRear);
		tangent.Normalize();

		if (RearGlowGO != null)
		{
			RearGlowGO.transform.rotation = Quaternion.LookRotation(-NormalRear, tangent);

			RearGlowGO.transform.position = RigidBody.position +
									Quaternion.LookRotation(RigidBody.forward, Vector3.up) *
									new Vector3(StartPosition.x, -DistToFloor + 0.05f,
												GlowRearPosition.z);
		}


		PhaseTimer.UpdateStop("CarGroundglow");	
        
    }

	/// <summary>
	/// Switches each glow's renderer independently; a glow that was never created is ignored.
	/// </summary>
	public void SetCarGlowVisibility(bool front, bool rear)
	{
		if (FrontGlowGO != null)
		{
			FrontGlowGO.GetComponent<MeshRenderer>().enabled = front;
		}

		if (RearGlowGO != null)
		{
			RearGlowGO.GetComponent<MeshRenderer>().enabled = rear;
		}
	}
}
