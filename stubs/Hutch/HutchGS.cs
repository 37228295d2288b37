// Stand-in for the maker's (Hutch's) GameSparks layer, HutchGS, and its event and parameter names (EventIds,
// RequestParamIds): it makes the SDK's LogEventRequest for an event key (the GameSparks stand-in has no server).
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

public static class RequestParamIds
{
	public const string DRIVENOW_FINAL_SKILL = "DRIVENOW_FINAL_SKILL";
	public const string DRIVENOW_INITIAL_SKILL = "DRIVENOW_INITIAL_SKILL";
}
