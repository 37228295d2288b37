using UnityEngine;

namespace RaceKings.CameraSequencer {

    // One shot of a sequence: the camera moves from its start to its destination, looking at the look-at target.
    public class CameraShot : MonoBehaviour {

        public float Duration = 1.0f;
        public CS_Start CS_Start;
        public CS_Destination CS_Destination;
        public CS_LookAt CS_LookAt;
        public EaseType EaseType = EaseType.Linear;
        public AnimationCurve Curve;
        public float StartFieldOfView = 60.0f;
        public float EndFieldOfView = 60.0f;
        public float FadeToBlack = 0.0f;

        public float GetDuration() {
            return Duration;
        }

        public void Lerp(float lerpValue, CS_CameraValues cameraValues) {
            float t = CS_Easing.LerpTransform(lerpValue, EaseType, Curve);

            Vector3 start = CS_Start != null ? CS_Start.transform.position : transform.position;
            Vector3 destination = CS_Destination != null ? CS_Destination.transform.position : start;
            cameraValues.Position = Vector3.Lerp(start, destination, t);

            if (CS_LookAt != null) {
                cameraValues.Rotation = Quaternion.LookRotation((CS_LookAt.transform.position - cameraValues.Position).normalized, Vector3.up);
            }
            else if (CS_Start != null) {
                cameraValues.Rotation = CS_Start.transform.rotation;
            }

            cameraValues.FieldOfView = Mathf.Lerp(StartFieldOfView, EndFieldOfView, t);
            cameraValues.FadeToBlack = FadeToBlack;
        }
    }
}
