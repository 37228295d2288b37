// Stand-in for Tazman-Audio Fabric's EventManager (no audio here): takes posted events and plays nothing,
// so no notification ever comes back.
using UnityEngine;

namespace Fabric
{
	public enum EventAction
	{
		PlaySound,
		StopSound,
		StopAllSounds,
		PlayRegion,
		QueueRegion,
		FlushQueue
	}

	public enum EventNotificationType
	{
	}

	public delegate void OnEventNotify(EventNotificationType type, string eventName, object info, GameObject gameObject, object userData);

	public class EventManager : MonoBehaviour
	{
		public static EventManager Instance { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
		{
			return false;
		}

		public bool PostEventNotify(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject, OnEventNotify notifyCallback, object userData)
		{
			return false;
		}
	}
}
