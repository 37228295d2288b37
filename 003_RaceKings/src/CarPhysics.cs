/*
 * Keeps a car's physics body close to its controller. Init stores the global parameters and brakes
 * every wheel. SettleCar pitches the controller to its wheels, drops it onto the ground below and
 * lets the body settle. CorrectPhysicsCarDeltas pulls the body's local position and rotation back
 * towards zero. UpdateCarForces adds a pitch torque while the car is airborne. The correction and
 * torque code reads GlobalParams, so Init must run before it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CarWheel
{
    /// <summary>
    /// These are indexes into WheelColliders. SetWheelOffsets and SettleCar index the array
    /// directly, so it must hold at least Count entries.
    /// </summary>
    public const int FrontLeft = 0;
    public const int FrontRight = 1;
    public const int RearLeft = 2;
    public const int RearRight = 3;

    public const int Count = 4;
}

[Serializable]
public class CarPhysics : ReloadableBehaviour
{
    public bool IsInAir { get; private set; }
    protected override void OnFirstLoad()
    {
        OnReload();
    }
    protected override void OnReload()
    {
    }

    public void InitIsInAir(Vector3[] wheelPositions)
    {
        IsInAir = false;
    }

    public void Init(GlobalCarParams globalCarParams)
    {
        foreach (WheelCollider w in WheelColliders)
        {
            // Every wheel starts with 1000 brake torque.
            w.brakeTorque = 1000;
        }

        float averageSuspensionDist = 0.0f;
        foreach (WheelCollider w in WheelColliders)
        {
            averageSuspensionDist += w.suspensionDistance;
        }
        if(WheelColliders.Length > 0)
            averageSuspensionDist /= WheelColliders.Length;

        GlobalParams = globalCarParams;
    }

    public void SetForceOnGround(bool state)
    {
    }

    public void UpdateIsInAir(Vector3[] wheelPositions)
    {
    }

    public void UpdateCarForces(Vector3 splineLook, float carSpeedMS, float carAng, bool inAir)
    {
        // Apply a little rotational torque while in air to match gradient of spline
        if (inAir)
        {
            // Euler angles come back in the range 0–360. Values from 180 up are folded to
            // negatives to give a signed pitch; for example, 350 becomes -10.
            float ang = RigidBody.transform.localEulerAngles.x;
            if (ang >= 180.0f) ang -= 360.0f;

            // The torque shrinks as pitch nears the maximum. With a maximum of 30, a pitch of 15
            // gives 0.5, a pitch of 30 or more gives 0, and any negative pitch clamps to full
            // strength.
            float scale = Mathf.Clamp01(1.0f - (ang / GlobalParams.CarXRotationMaxAngle));

            // (z, 0, -x) is the spline direction turned 90° in the horizontal plane; a look of
            // (0,0,1) gives the axis (1,0,0). The torque therefore pitches the body about a
            // horizontal axis across the track.
            Vector3 torqueAxis = new Vector3(splineLook.z, 0.0f, -splineLook.x);
            RigidBody.AddTorque(torqueAxis * GlobalParams.BodyInAirPitchForce * scale);
        }
    }

    public void ResetPhysicsCarDeltas()
    {
        Vector3 localPos = RigidBody.transform.localPosition;
        localPos.x = 0.0f;
        localPos.z = 0.0f;
        RigidBody.transform.localPosition = localPos;

        RigidBody.transform.localRotation = Quaternion.identity;
    }

    public void CorrectPhysicsCarDeltas()
    {
        // When CheapCarPhysics is set, every correction force below is doubled.
        float fdt         = (!DeviceQuality.CheapCarPhysics) ? 1.0f : 2.0f;
        float posForce    = GlobalParams.CarPositionDeltaCorrectionForce * fdt;
        float xRotForce   = GlobalParams.CarXRotationCorrectionForce * fdt;
        float yRotForce   = GlobalParams.CarYRotationCorrectionForce * fdt;
        float zRotForce   = GlobalParams.CarZRotationCorrectionForce * fdt;


        //for x & z
        Vector3 newlocalPos = RigidBody.transform.localPosition;

        // Only x and z are pulled back toward 0, and local y is left as it is.
        newlocalPos.x = CorrectPhysicsValue(newlocalPos.x, 0.0f, GlobalParams.CarPositionDeltaMax, posForce);
        newlocalPos.z = CorrectPhysicsValue(newlocalPos.z, 0.0f, GlobalParams.CarPositionDeltaMax, posForce);

        // Both branches make the same assignment; the timer only wraps it while profiling is
        // running and not paused.
        if (CallTimer.Running && !CallTimer.Paused)
        {
            CallTimer.Push("setting RigidBody localPosition");
            RigidBody.transform.localPosition = newlocalPos;
            CallTimer.Pop("setting RigidBody localPosition");
        }
        else
        {
            RigidBody.transform.localPosition = newlocalPos;
        }


        //for y - yaw
        Vector3 newRot = RigidBody.transform.localEulerAngles;

        if (newRot.y >= 180.0f) newRot.y = newRot.y - 360.0f;
        // Yaw has a start angle of 0, so any nonzero yaw is corrected. Pitch and roll are
        // corrected only past their configured start angles.
        newRot.y = CorrectPhysicsValue(newRot.y, 0.0f, GlobalParams.CarYRotationMaxAngle, yRotForce);

        //for x - pitch
        if (newRot.x >= 180.0f) newRot.x = newRot.x - 360.0f;
        newRot.x = CorrectPhysicsValue(newRot.x, GlobalParams.CarXRotationCorrectionForceStartAngle, GlobalParams.CarXRotationMaxAngle, xRotForce);

        //for z - roll
        if (newRot.z >= 180.0f) newRot.z = newRot.z - 360.0f;
        newRot.z = CorrectPhysicsValue(newRot.z, GlobalParams.CarZRotationCorrectionForceStartAngle, GlobalParams.CarZRotationMaxAngle, zRotForce);

        if (CallTimer.Running && !CallTimer.Paused)
        {
            CallTimer.Push("setting RigidBody localEulerAngles");
            RigidBody.transform.localEulerAngles = newRot;
            CallTimer.Pop("setting RigidBody localEulerAngles");
        }
        else
        {
            RigidBody.transform.localEulerAngles = newRot;
        }
    }

    /// <summary>
    /// First f is clamped to ±maxDelta. Once |f| exceeds startDelta, f is scaled by 1 - maxForce·dt
    /// on each call, and a nonzero startDelta ramps the force from 0 at startDelta to full at
    /// maxDelta. For example, f = 12, start 0, max 10, force 5, dt 0.02: the clamp gives 10, the
    /// factor is 0.9, and the result is 9. With start 5 and f = 7.5, the force halves to 2.5, the
    /// factor is 0.95, and the result is 7.125. If force·dt reaches 1, the factor floors at 0 and f
    /// snaps to zero.
    /// </summary>
    float CorrectPhysicsValue(float f, float startDelta, float maxDelta, float maxForce)
    {
        f = Mathf.Clamp(f, -maxDelta, maxDelta);

        float absDelta = Mathf.Abs(f);
        if (absDelta > startDelta)
        {
            if (startDelta != 0.0f)
            {
                maxForce *= Mathf.Clamp01((absDelta - startDelta) / (maxDelta - startDelta));
            }

            float perc = Mathf.Max(1.0f - (maxForce * Time.deltaTime), 0.0f);
            f *= perc;
        }

        return f;
    }

    public void SetWheelOffsets(Vector3 front, Vector3 rear)
    {
        // The right-hand wheels take the offsets as given, and the left-hand wheels mirror x.
        if (WheelColliders != null)
        {
            if (WheelColliders[CarWheel.FrontLeft] != null)
            {
                WheelColliders[CarWheel.FrontLeft].transform.localPosition = new Vector3(-front.x, front.y, front.z);
            }

            if (WheelColliders[CarWheel.FrontRight] != null)
            {
                WheelColliders[CarWheel.FrontRight].transform.localPosition = front;
            }

            if (WheelColliders[CarWheel.RearLeft] != null)
            {
                WheelColliders[CarWheel.RearLeft].transform.localPosition = new Vector3(-rear.x, rear.y, rear.z);
            }

            if (WheelColliders[CarWheel.RearRight] != null)
            {
                WheelColliders[CarWheel.RearRight].transform.localPosition = rear;
            }
        }
    }

    public void SettleCar(bool kinematic, CarShadow shadow, Vector3 shadowLocalPos)
    {
        // Init car orientation
        Vector3 localForwardFace = WheelColliders[CarWheel.FrontRight].transform.localPosition - WheelColliders[CarWheel.RearRight].transform.localPosition;
        // Subtracting the radius difference makes the pitch follow the line through the wheel
        // bottoms. For example, a rise of 0.1 over 2 m gives about 2.9°.
        localForwardFace.y -= (WheelColliders[CarWheel.FrontRight].radius - WheelColliders[CarWheel.RearRight].radius);
        Vector3 rot = CarControllerTransform.localEulerAngles;
        rot.x = Mathf.Atan2(localForwardFace.y, localForwardFace.z) * Mathf.Rad2Deg;
        // Set its rotation to match the spline
        CarControllerTransform.localEulerAngles = rot;

        // Cast to find the ground under the middle of the car
        int carLayerMask = RaycastMask.GetMask(eLayers.Car);
        RaycastHit rcHit;
        float raycastOffset = -1.0f;
        // Subtracting a -1 offset starts the ray 1 unit above the controller, and it reaches 20
        // units down.
        bool onFloor = Physics.Raycast(CarControllerTransform.position - new Vector3(0.0f, raycastOffset, 0.0f), -Vector3.up, out rcHit, 20.0f, carLayerMask);

        if (onFloor)
        {
            Vector3 pos = CarControllerTransform.position;
            // The controller moves down by how far the front-right wheel's bottom sits above the
            // hit point, less that wheel's suspension distance.
            pos.y -= (WheelColliders[CarWheel.FrontRight].transform.position.y - WheelColliders[CarWheel.FrontRight].radius - rcHit.point.y - WheelColliders[CarWheel.FrontRight].suspensionDistance);
            CarControllerTransform.position = pos;

            // Put the car shadow on the floor (with a bit of tolerance to avoid z-fighting)
            if (shadow != null)
            {
                Vector3 projection = Vector3.Cross(this.transform.right, rcHit.normal);
                projection.Normalize();
                shadow.transform.rotation = Quaternion.LookRotation(-rcHit.normal, projection);
                shadow.transform.position = CarControllerTransform.position + new Vector3(shadowLocalPos.x, -rcHit.distance - raycastOffset + 0.05f, shadowLocalPos.z);
            }
        }

        // A kinematic car stays where it was placed. The settling coroutine is started only in
        // play mode.
        if (kinematic)
        {
            RigidBody.isKinematic = true;
        }
        else if (Application.isPlaying) 
        {
            StartCoroutine(SettleCarBody());
        }
    }

    IEnumerator SettleCarBody()
    {
        CarVisuals visuals = GetComponent<CarVisuals>();
        if (visuals != null)
        {
            Vector3 localPos = visuals.VisualBodyTransform.localPosition;
            Quaternion localRot = visuals.VisualBodyTransform.localRotation;
            Vector3 pos = visuals.VisualBodyTransform.position; ;
            Quaternion rot = visuals.VisualBodyTransform.rotation;
            
            // Let gravity settle car body for 2 seconds
            float stopwatch = 0.0f;
            // The visual body is held at its world pose for 2 s of frame time while the body
            // beneath it settles. After that its local pose is restored and the rigidbody's
            // velocities are cleared. If there is no CarVisuals component, none of this happens,
            // and that includes the velocity reset.
            while (stopwatch < 2.0f)
            {
                visuals.VisualBodyTransform.position = pos;
                visuals.VisualBodyTransform.rotation = rot;
                stopwatch += Time.deltaTime;
                yield return null;
            }

            visuals.VisualBodyTransform.localPosition = localPos;
            visuals.VisualBodyTransform.localRotation = localRot;

            RigidBody.velocity = Vector3.zero;
            RigidBody.angularVelocity = Vector3.zero;
        }
    }

    public Rigidbody RigidBody;
    public Transform CarControllerTransform;
    public WheelCollider[] WheelColliders = new WheelCollider[CarWheel.Count];

    private GlobalCarParams GlobalParams;
}
