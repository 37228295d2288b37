// Stand-in for the maker's (Hutch's) GameSparks layer, HutchGS, and its event names (EventIds): it makes the SDK's LogEventRequest for an event key (the GameSparks stand-in has no server).
using GameSparks.Api.Requests;
using UnityEngine;

public class HutchGS : MonoBehaviour
{
	public LogEventRequest CreateLogEventRequest(string eventKey)
	{
		return new LogEventRequest().SetEventKey(eventKey);
	}
}

public static class EventIds
{
	public const string DRIVENOW_PARTY_TUTORIAL_COMPLETE = "DRIVENOW_PARTY_TUTORIAL_COMPLETE";
}
