using UnityEngine;

// This class attempts to detect the grounding state of a CarWheelController like Unity's WheelCollider
// The problem with Unity's wheel collider in this class is that it doesn't fully geometrically match the wheel (given that the radius of the wheel is
// calculated from the mesh inside a pivot behind the wheel).
// This causes the car to float above the ground. This is OK during some modes (street in particular), but on track / vintage / retro, where
// the wheel should always be on the ground, and be pulled towards the ground, Unity's wheel collider is not up for the job.
// This class should be removed if this is ever fixed by Unity.
public class MinimalCollider {

    private const float InAirDelay = 1f;
    private const float RayLength = 20f;

    public float LastYPosition {
        get { return this.LastYPosition_; }
    }

    /// <summary>
    /// Starts at the InitialY sentinel, so UpdateIsInAir does nothing until Init has found ground
    /// below the car.
    /// </summary>
    private float LastYPosition_ = InitialY;

    public bool IsInAir {
        get {
            if (this.ForceOnGround == true) {
                return false;
            }
            // InAirCount is whole frames against a delay of 1, so at least two consecutive
            // airborne updates are needed before this reports true.
            return InAirCount > InAirDelay;
        }
    }

    public bool ForceOnGround { get; private set; }

    public void SetForceOnGround(bool state) {
        ForceOnGround = state;
    }

    private const float InitialY = -10000f;

    private int InAirCount;
    private float LastYVelocity;
    private float SuspensionTravel;
    private int LayerMaskValue;

    public MinimalCollider(float suspensionTravel) {
        this.SuspensionTravel = suspensionTravel;
        // The ray skips the layers flagged in eLayers.Car, so it can hit ground but not the car's
        // own colliders.
        this.LayerMaskValue = RaycastMask.GetMask(eLayers.Car);
    }

    public void Init(Vector3 carPosition) {
        Vector3 raycastPoint = carPosition;
        // The ray starts at height 50 and reaches 70 down, so only ground between y 50 and -20 is
        // found.
        raycastPoint.y = 50f;

        InAirCount = 0;
        LastYVelocity = 0f;

        RaycastHit raycastHit;
        if (Physics.Raycast(raycastPoint, -Vector3.up, out raycastHit, 70f, LayerMaskValue)) {
            LastYPosition_ = raycastHit.point.y;
        }
        else {
            LastYPosition_ = InitialY;
        }
    }

    public bool UpdateIsInAir(Vector3 wheelPosition) {
        // No ground was found at Init, so the count is left alone and the current state is
        // reported unchanged.
        if (LastYPosition_ == InitialY) {
            return IsInAir;
        }

        RaycastHit raycastHit;

        Vector3 raycastPoint = wheelPosition;
        // The ray starts 2 above the last tracked height and covers down to 18 below it.
        raycastPoint.y = LastYPosition_ + 2f;

        if (Physics.Raycast(raycastPoint, -Vector3.up, out raycastHit, RayLength, LayerMaskValue)) {
            float ga = Physics.gravity.y;
            float predictedYVelocity = LastYVelocity + ga * Time.fixedDeltaTime;
            float predictedYPosition = LastYPosition_ + predictedYVelocity * Time.fixedDeltaTime;
            float actualYPosition = raycastHit.point.y;

            // Negative slack below the predicted height that still counts as contact. With gravity
            // -9.81, a step of 0.02 and travel 0.2, it is about -0.204.
            float threshold = ga * Time.fixedDeltaTime * Time.fixedDeltaTime - SuspensionTravel * 1f;

            bool inAir = true;
            if (actualYPosition >= predictedYPosition + threshold) {
                if (actualYPosition >= predictedYPosition) {
                    // The wheel has impacted the ground - adjust velocity and position accordingly.
                    // Velocity = distance / time,
                    float impactYVelocity = (actualYPosition - LastYPosition_) / Time.fixedDeltaTime;
                    float impactYAcceleration = (impactYVelocity - LastYVelocity) / Time.fixedDeltaTime;
                    float limitedImpactYAcceleration = impactYAcceleration;
                    // Caps upward correction so a sudden step in the ground cannot launch the
                    // tracked height.
                    if (limitedImpactYAcceleration > 50f) {
                        limitedImpactYAcceleration = 50f;
                    }

                    predictedYVelocity = limitedImpactYAcceleration * Time.fixedDeltaTime;
                    predictedYPosition = LastYPosition_ + predictedYVelocity * Time.fixedDeltaTime;
                    // After an impact the tracked velocity restarts from rest, and the position
                    // keeps only the limited rise.
                    predictedYVelocity = 0f;
                }
                inAir = false;
            }

            if (inAir) {
                InAirCount++;
            }

            if (!inAir && InAirCount > 0) {
                InAirCount = 0;
            }

            LastYPosition_ = predictedYPosition;
            LastYVelocity = predictedYVelocity;
            wheelPosition.y = LastYPosition_;
        }
        else {
            // A miss within RayLength counts as an airborne frame, and the tracked height and
            // velocity are not advanced.
            InAirCount++;
        }

        return IsInAir;
    }

}
