/*
 * Plays the red or green car light sound on request.
 */
using UnityEngine;

public class TrafficLightAudio : MonoBehaviour
{
	public void Red() { AudioManager.PlaySfx(SFX.Car.Red); }
	public void Green() { AudioManager.PlaySfx(SFX.Car.Green); }
}
