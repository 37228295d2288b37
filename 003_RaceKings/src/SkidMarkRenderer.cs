using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One per wheel. Update does nothing until Initialise has supplied the wheel and controller.
/// </summary>
public class SkidMarkRenderer : MonoBehaviour
{
    CarController controller;
    WheelCollider wheelCollider;
	
	public float						Length							=	0.23f; // Length in meters
	public float						Width							=	0.25f; // Width in meters
	public float						NewSkidDistance					=	0.5f; // Minimum length of one skid trail element, should never be shorter than the skid length

	public float						SkidLifeTime					=	5.0f; // Life time of the skids
	public float						SkidFadeOutDuration				=	5.0f; // Fading out takes some time

	List<SkidMark>						skidMarks;
	SkidMark							currentSkidMark;
    Pool<SkidMark>                      SkidMarksPool;

    public int PoolSize = 20;

	Vector3								previousHit						=	Vector3.zero;
    int                                 numFramesInAir;

    public SkidMarkRenderer()
    {
    }

    void Awake()
    {
        // Instantiate the arrays
        previousHit = Vector3.zero;
        currentSkidMark = null;
        skidMarks = new List<SkidMark>(PoolSize);
    }

    public void Initialise(WheelCollider wheelCollider, CarController controller)
    {
        this.wheelCollider = wheelCollider;
        this.controller = controller;
        SkidMarksPool = new Pool<SkidMark>();
        // Fixed pool. Alloc can return null once all PoolSize marks are in use.
        SkidMarksPool.Preallocate(PoolSize, "SkidMark", name, new Vector3(0.0f, 0.01f, 0.0f), new Quaternion());
    }

	void Update()
	{
        PhaseTimer.UpdateStart("SkidMarkRenderer");

        if (wheelCollider == null || controller == null)
		{
			Debug.LogWarning("SkidMarkRenderer doesn't have a wheel collider or car physics controller assigned!");
			return;
		}

        // Get rid of any dead effectMeshes
		for (int i = skidMarks.Count - 1; i >= 0; --i)
		{
            if (skidMarks[i].Dead)
			{
                SkidMarksPool.Free(skidMarks.TakeAt(i));
			}
		}

		Vector3 hit = Vector3.zero;
		bool grounded = controller.LayingSkidmarks();
        if (grounded)
        {
            WheelHit hitInfo;
            bool hitground = wheelCollider.GetGroundHit(out hitInfo);
            if (hitground == true)
            {
                numFramesInAir = 0;

                //find exact tyre position and get the ground position.
                hit = hitInfo.point;
            }
            else
            {
                ++numFramesInAir;

                // Wheels can leave the ground when hitting small bumps, just keep laying skids down if we're only in the air for a couple of frames.
                if (numFramesInAir <= 2)
                {
                    hit = wheelCollider.transform.position - wheelCollider.transform.up * (wheelCollider.suspensionDistance + wheelCollider.radius);
                }
                else
                {
                    grounded = false;
                }
            }
        }

		if (grounded == true)
		{
			hit.y							+=	0.1f; //Avoid overlapping the line with the road
			
			Vector3 startPoint				=	hit; //The point we are at right now

			// Direction comes from the last saved point, which after a gap may be far back.
			Vector3 carForwardDir			=	Vector3.Normalize(startPoint - previousHit); // vector for forward direction of the car.
			Vector3 carSideDir				=	Vector3.Cross(Vector3.up, carForwardDir); // vector for side direction of the car.

			// Zero gives full alpha strength in StartMesh.
			float currentSuspensionDist		=	0; //how compressed the suspension is.//lws references wheelHit.force, but the presence of the fake suspension made grounded jitter like all wild

			// A jump over NewSkidDistance (0.5 m, compared squared as 0.25) starts a new mark.
			// Smaller moves extend the current one once they exceed Length (0.23 m).
			if (currentSkidMark == null || Vector3.SqrMagnitude(hit - previousHit) > (NewSkidDistance * NewSkidDistance))
			{
				if (currentSkidMark != null)
				{
					currentSkidMark.EndSkid ();
				}

                SkidMark newSkidMark = SkidMarksPool.Alloc();

				// A null from an exhausted pool leaves currentSkidMark and previousHit unchanged.
				if (newSkidMark != null)
                {
                    currentSkidMark = newSkidMark;
					skidMarks.Add (currentSkidMark);

					currentSkidMark.StartMesh (Length, Width, SkidLifeTime, SkidFadeOutDuration, hit, carForwardDir, carSideDir, currentSuspensionDist);
                    previousHit = hit; // save point for future reference.

				}
			}
			else if (Vector3.SqrMagnitude(hit - previousHit) > (Length * Length))
			{
				if (currentSkidMark != null)
				{
					currentSkidMark.ContinueMesh (hit, carForwardDir, carSideDir, currentSuspensionDist);
				}

				previousHit = hit; // save point for future reference.
			}
        }
        else
        {
            if(currentSkidMark != null)
            {
                currentSkidMark.EndSkid();// stop the last one if the car stops...
            }
            // Cleared so the next grounded frame always starts a new mark.
            currentSkidMark = null;
        }

        PhaseTimer.UpdateStop("SkidMarkRenderer");
    }
}
