/*
 * Holds one camera state: position, rotation, field of view, near clip plane and a fade amount.
 * CameraSequencer fills it by evaluating shots and pushes it onto the live camera each frame with
 * ApplyValuesToCamera. ExtractValuesFromCamera copies in the other direction.
 */
using UnityEngine;

namespace RaceKings.CameraSequencer {

    public class CS_CameraValues {

        #region Camera Variables

        public Vector3 Position;
        public Quaternion Rotation;
        public float FieldOfView;
        public float NearClipPlane = 0.3f; // For some reason this always overwrites CarCamera (forcing game to a lower clip plane on return!)
        public float FadeToBlack = 1.0f;

        #endregion

        #region Interface

        public void ApplyValuesToCamera(Camera camera, CS_FadeOutQuad fadeOutQuadComponent = null) {
            camera.transform.position = this.Position;
            camera.transform.rotation = this.Rotation;
            camera.fieldOfView = this.FieldOfView;
            camera.nearClipPlane = this.NearClipPlane;
            // Unity's Object-to-bool conversion is false for null or destroyed components, so
            // without an overlay the fade value is simply not sent.
            if (fadeOutQuadComponent) {
                fadeOutQuadComponent.FadeToBlackAmount = this.FadeToBlack;
            }
        }

        /// <summary>
        /// FadeToBlack is not read from the camera and keeps its previous value.
        /// </summary>
        public void ExtractValuesFromCamera(Camera camera) {
            this.FieldOfView = camera.fieldOfView;
            this.Position = camera.transform.position;
            this.Rotation = camera.transform.rotation;
            this.NearClipPlane = camera.nearClipPlane;
        }

        #endregion
    }
}
