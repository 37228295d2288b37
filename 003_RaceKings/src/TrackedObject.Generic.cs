/*
 * Tracks live instances in a static set of weak references, one set per closed type T. Instances
 * are added in Start and removed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrackedObject<T> : MonoBehaviour
{
	static HashSet<System.WeakReference> TrackedObjects = new HashSet<System.WeakReference>();
	
	protected virtual void Start()
	{
		TrackedObjects.Add(new System.WeakReference(this));
	}
	
	protected virtual void OnDestroy()
	{
		TrackedObjects.RemoveWhere(x => x.Target == this);
	}
	
	[DebugPanelClassInstance]
	public static IEnumerable<T> GetInstances()
	{
		// Each target is cast to T.
		return TrackedObjects.Select(x => x.Target).Cast<T>();
	}
}
