using UnityEngine;

namespace RaceKings.CameraSequencer {
    /// <summary>
    /// End marker of a shot; ExecuteInEditMode lets it run while editing too.
    /// </summary>
    [ExecuteInEditMode]
    public class CS_Destination : MonoBehaviour {
        
        public CameraShot Shot;

	    // Use this for initialization
	    void Start () {
	    
	    }
	    
	    // Update is called once per frame
	    void Update () {
	    
	    }
    }
}
