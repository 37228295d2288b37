/*
 * Plays the configured Sound on Awake, or after Delay seconds when Delay is positive.
 */
using UnityEngine;

public class AudioOnAwake : MonoBehaviour
{
	[SerializeField]
	[LimitTo(typeof(FabricEventName))]
    SerializableEnum Sound = new SerializableEnum();

	[SerializeField]
	float Delay;

    void Awake()
	{
		if (Delay > 0f)
		{
			DeferredAction.Invoke(Delay, () => AudioManager.PlaySfx(Sound));
		}
		else
		{
    		AudioManager.PlaySfx(Sound);
		}
    }
}
