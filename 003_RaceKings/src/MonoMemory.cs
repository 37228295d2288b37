/*
 * Samples the managed heap size each frame, in bytes and MiB, without waiting for a collection.
 */
using UnityEngine;

public class MonoMemory : MonoBehaviour, IMemoryGuage
{
	public long BytesUsed { get; private set; }
	public float MibUsed { get; private set; }

	void Update ()
	{
		BytesUsed = System.GC.GetTotalMemory(false);
		MibUsed = BytesUsed / 1048576.0f;
	}
}
