/*
 * Singleton that instantiates the TrackCollision child prefab when loaded and shows it; Enable
 * relies on that load having happened.
 */
using UnityEngine;


// Turns the track collision on and off

public class TrackCollision : PersistentSingleton<TrackCollision>
{
	private Transform Collision;
	
	protected override void OnLoad()
	{
		base.OnLoad();
		
		Collision = this.LoadChildPrefab<Transform>("TrackCollision");
		
		Enable(true);
	}
	
	public void Enable(bool enable)
	{
		Collision.gameObject.SetActive(enable);
	}
}
