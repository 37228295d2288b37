/*
 * Empty component used as a handle for a track, for example as the settings dictionary key.
 */
using UnityEngine;


public class TrackData : MonoBehaviour
{
}
