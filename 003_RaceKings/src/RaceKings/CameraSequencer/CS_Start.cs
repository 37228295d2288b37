using UnityEngine;

namespace RaceKings.CameraSequencer {

    // Placed on the start point. Faces the shot's look-at target.
    [ExecuteInEditMode]
    public class CS_Start : MonoBehaviour {

        public CameraShot Shot;

        // Use this for initialization
        void Start() {

        }

        // Update is called once per frame
        void Update() {
            if (Shot != null && Shot.CS_LookAt != null) {
                Vector3 lookAt = (Shot.CS_LookAt.transform.position - this.transform.position).normalized;

                // If the target shares this position or sits straight above or below, the
                // direction is zero or parallel to up, and the resulting rotation is not
                // meaningful.
                this.transform.rotation = Quaternion.LookRotation(lookAt, Vector3.up);
            }
        }
    }
}
