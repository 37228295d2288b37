/*
 * Lists three playback states: playing, not playing and paused, with values 0 to 2.
 */
using UnityEngine;

namespace RaceKings.CameraSequencer
{
    public enum ePlayState
    {
        Playing,
        NotPlaying,
        Paused
    }
}
