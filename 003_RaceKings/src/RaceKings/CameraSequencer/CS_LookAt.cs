using UnityEngine;
using RaceKings.CameraSequencer;

namespace RaceKings.CameraSequencer {
    /// <summary>
    /// Look-at target of a shot; CS_Start turns toward it.
    /// </summary>
    public class CS_LookAt : MonoBehaviour {

        private bool targetAquired = false;
        public LookAtAutoTarget LookAtTarget = LookAtAutoTarget.Custom;

        // Use this for initialization
        void Start () {
        }
        
        // Update is called once per frame
        void Update () {

        }
    }
}
