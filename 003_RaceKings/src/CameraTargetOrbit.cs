/*
 * Spins this object about the vertical axis and tilts it about the camera's right axis, driven by
 * touch drags while the hub or dealer screen is on top. Each frame, moved touches add to the yaw
 * and pitch speeds. Drag, clamping and damping then shrink those speeds before they are added into
 * Angle and UpAngle. Pitch runs only when Camera is set, and it slows harder near its limits.
 */
using UnityEngine;

public class CameraTargetOrbit : MonoBehaviour
{
    /// <summary>
    /// Damping factors are tuned per frame at this step; at 60 fps, 0.95 becomes 0.95^0.5 ≈ 0.975
    /// per frame, so two frames still give 0.95.
    /// </summary>
    private const float AssumedDt = 1f / 30f;
    
    #region Editor properties
    public Camera Camera;
    
    public float AngSpeed = 20;
    public float Angle = 96;
    public float Damping = 0.95f;
    public float TorqueMul = 20;
    public float MaxAngSpeed = 250;
    public float ConstantDrag;
    
    public float UpAngSpeed;
    public float UpAngle;
    public float UpDamping = 0.95f;
    public float UpTorqueMul = 12;
    public float UpMaxAngSpeed = 50;
    public float UpAngleMin = -2;
    public float UpAngleMax = 15;
    public float UpAngleDampingRange = 2;
    public float UpAngleMinDamping;
    public float UpConstantDrag;
    #endregion
    
    private void Update()
    {
        if (ScreenManager.TopScreen == null)
            return;
        GlobalTouchInput.EnsureExists();

        float upAngleFromMin = UpAngle - UpAngleMin;

        if (ScreenManager.TopScreen.GetType() == typeof(HubScreen) ||
               ScreenManager.TopScreen.GetType() == typeof(DealerScreen))
        {
            foreach (var t in GlobalTouchInput.Touches)
            {
                if (t.phase != TouchPhase.Moved)
                    continue;
                float inputDx = t.deltaPosition.x;
                float dAngV = inputDx * TorqueMul;
                AngSpeed += dAngV * Time.deltaTime;

                float inputDy = -t.deltaPosition.y;
                float dUpAngV = inputDy * UpTorqueMul;
                // Drag toward a pitch limit is dropped within UpAngleDampingRange of it; with min
                // -2, range 2 and UpAngle -1, the distance is 1, so downward input is zeroed.
                if (upAngleFromMin < UpAngleDampingRange && dUpAngV < 0)
                    dUpAngV = 0;
                else
                {
                    float angleToMax = UpAngleMax - UpAngle;
                    if (angleToMax < UpAngleDampingRange && dUpAngV > 0)
                        dUpAngV = 0;
                }
                UpAngSpeed += dUpAngV * Time.deltaTime;
            }   
        }
        
        float angSpeedDrag = ConstantDrag * Time.deltaTime;
        // Drag moves speed toward zero and snaps it to zero rather than letting it change sign.
        if (angSpeedDrag > Mathf.Abs(AngSpeed))
            AngSpeed = 0;
        else if (AngSpeed > 0)
            AngSpeed -= angSpeedDrag;
        else 
            AngSpeed += angSpeedDrag;
        
        AngSpeed = Mathf.Clamp(AngSpeed, -MaxAngSpeed, MaxAngSpeed);
        float dampingMult = Time.deltaTime / AssumedDt;
        float effectiveDamping = Mathf.Pow(Damping, dampingMult);
        AngSpeed *= effectiveDamping;
        Angle += AngSpeed * Time.deltaTime;
        Quaternion targetRot = Quaternion.Euler(0, Angle, 0);
        transform.rotation = targetRot;
        
        if (Camera)
        {
            float upAngSpeedDrag = ConstantDrag * Time.deltaTime;
            if (upAngSpeedDrag > Mathf.Abs(UpAngSpeed))
                UpAngSpeed = 0;
            else if (UpAngSpeed > 0)
                UpAngSpeed -= upAngSpeedDrag;
            else 
                UpAngSpeed += upAngSpeedDrag;
            
            UpAngSpeed = Mathf.Clamp(UpAngSpeed, -UpMaxAngSpeed, UpMaxAngSpeed);
            float upDamping = Damping;
            // While moving toward a limit inside the range, damping blends from UpAngleMinDamping
            // at the limit to the normal value at the range edge.
            if (upAngleFromMin < UpAngleDampingRange && UpAngSpeed < 0)
                upDamping = Mathf.Lerp(UpAngleMinDamping, upDamping, upAngleFromMin / UpAngleDampingRange);
            else
            {
                float angleToMax = UpAngleMax - UpAngle;
                if (angleToMax < UpAngleDampingRange && UpAngSpeed > 0)
                    upDamping = Mathf.Lerp(UpAngleMinDamping, upDamping, angleToMax / UpAngleDampingRange);
            }
            float effectiveUpDamping = Mathf.Pow(upDamping, dampingMult);
            UpAngSpeed *= effectiveUpDamping;
            UpAngle += UpAngSpeed * Time.deltaTime;
            UpAngle = Mathf.Clamp(UpAngle, UpAngleMin, UpAngleMax);
            // Rotation was just reset to pure yaw, so this tilt is applied fresh each frame rather
            // than adding up.
            transform.Rotate(Camera.transform.right, UpAngle);
        }
    }
}
