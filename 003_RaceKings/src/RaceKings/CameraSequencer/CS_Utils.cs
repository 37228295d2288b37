using System.Collections.Generic;
using UnityEngine;

namespace RaceKings.CameraSequencer {
    public static class CS_Utils {

        /// <summary>
        /// Return a list of focal lengths that result in an integer angle of view. Useful for that real cinema experience.
        /// </summary>
        public static List<int> PrimeLenseFocalLengths = new List<int>() { 14, 24, 28, 35, 50, 85, 135 };

        /// <param name="focalLength">Lense in mm e.g 50mm</param>
        /// <returns>Angle in degrees with this lense on a vertical sensor</returns>
        public static float FocalLengthToAngleOfView(float focalLength) {
            float sensorSizeMm = 24; // There's a constraint with hard coding this but we're using a known lense pack right now for film industry and matching i.e 35mm, PL mount.
            // 114.59156 is 360/π, so this is 2·atan(sensor / (2·focal)) in degrees; 50mm gives
            // about 27.0°.
            return 114.59156f * Mathf.Atan(sensorSizeMm / (2 * focalLength));
        }

        public static T AddCSElement<T>(CameraShot shot) where T : Component {
            // The new object is named after the component type and parented under the shot,
            // keeping its world position.
            T element = (new GameObject(typeof(T).Name)).AddComponent<T>();
            element.transform.parent = shot.transform;
            return element;
        }
    }
}
