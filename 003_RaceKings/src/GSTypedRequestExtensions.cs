/*
 * Sends GameSparks typed requests through a PendingServerRequest, either waiting on it as a
 * coroutine (AwaitResponse) or starting it and returning at once (LogResponse). The shorter
 * overloads only fill in defaults, the GameSparks log topic, no description and no flags, and
 * funnel into the two full overloads, which share StartPendingRequest. That helper builds a log
 * description from the request type, event key and message type, reads the flags, and starts the
 * pending request with or without an overlay. The callback is handed on to the pending request
 * unchanged.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// Bit flags that combine: AllowEmpty is passed to the pending request, ShowOverlay makes it start
/// with an overlay.
/// </summary>
[Flags]
public enum ResponseFlags
{
	None        = 0,
	AllowEmpty  = 1 << 0,
	ShowOverlay = 1 << 1,
}

public static class GSTypedRequestExtensions
{
	/// <summary>
	/// Topic used by every overload that takes no explicit topic.
	/// </summary>
	const Topic LogTopic = Topic.GameSparks;

	public static IEnumerator<YieldInstruction> AwaitResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		return request.AwaitResponse(LogTopic, /*description*/null, flags: ResponseFlags.None, callback: callback);
	}

	public static IEnumerator<YieldInstruction> AwaitResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, Topic topic, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		return request.AwaitResponse(topic, /*description*/null, flags: ResponseFlags.None, callback: callback);
	}

	public static IEnumerator<YieldInstruction> AwaitResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, string description, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		return request.AwaitResponse(LogTopic, description, flags: ResponseFlags.None, callback: callback);
	}

	public static IEnumerator<YieldInstruction> AwaitResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, Topic topic, string description, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		return request.AwaitResponse(topic, description, flags: ResponseFlags.None, callback: callback);
	}

	public static IEnumerator<YieldInstruction> AwaitResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, ResponseFlags flags, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		return request.AwaitResponse(/*topic*/LogTopic, /*description*/null, flags, callback);
	}

	public static IEnumerator<YieldInstruction> AwaitResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, Topic topic, ResponseFlags flags, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		return request.AwaitResponse(topic, /*description*/null, flags, callback);
	}

	/// <summary>
	/// As an iterator method, nothing runs until the enumerator is first advanced, so the request
	/// is only sent once the caller starts iterating, for example as a Unity coroutine; yield
	/// return null then waits a frame between Busy checks.
	/// </summary>
	public static IEnumerator<YieldInstruction> AwaitResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, Topic topic, string description, ResponseFlags flags, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		var pending = StartPendingRequest(request, topic, description, flags, callback);
		// Busy is polled once per resumption; the coroutine finishes as soon as it reads false.
		while (pending.Busy) {
			yield return null;
		}
	}

	public static void LogResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		request.LogResponse(LogTopic, /*description*/null, flags: ResponseFlags.None, callback: callback);
	}

	public static void LogResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, Topic topic, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		request.LogResponse(topic, /*description*/null, flags: ResponseFlags.None, callback: callback);
	}

	public static void LogResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, string description, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		request.LogResponse(LogTopic, description, flags: ResponseFlags.None, callback: callback);
	}

	public static void LogResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, Topic topic, string description, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		request.LogResponse(topic, description, flags: ResponseFlags.None, callback: callback);
	}

	public static void LogResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, ResponseFlags flags, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		request.LogResponse(LogTopic, /*description*/null, flags, callback);
	}

	public static void LogResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, Topic topic, ResponseFlags flags, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		request.LogResponse(topic, /*description*/null, flags, callback);
	}

	/// <summary>
	/// Starts the request without waiting; the pending request is not returned, so the callback is
	/// the caller's only hook on the response.
	/// </summary>
	public static void LogResponse<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request, Topic topic, string description, ResponseFlags flags, System.Action<TResponse> callback = null) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		StartPendingRequest(request, topic, description, flags, callback);
	}

	/// <summary>
	/// Builds the log label from the request's runtime type name; for a LogEventRequest it appends
	/// ":eventKey" and, when the JSON data holds a non-empty string messageType, ":messageType".
	/// Example: event key "RACE_END" with messageType "result" gives
	/// "LogEventRequest:RACE_END:result".
	/// </summary>
	static string LogPrefix<TRequest, TResponse>(this GSTypedRequest<TRequest, TResponse> request) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		var logPrefix = request.GetType().Name;
		// The request is cast through object so the type test against LogEventRequest compiles for
		// any TRequest.
		if ((object)request is GameSparks.Api.Requests.LogEventRequest) {
			var e = (object)request as GameSparks.Api.Requests.LogEventRequest;
			// EventKey yields an empty string when the key is missing, leaving a trailing colon.
			logPrefix += ":{0}".Args(e.EventKey());
			var json = e.JSONData;
			if (json.ContainsKey("messageType")) {
				var messageType = json["messageType"] as string;
				if (!string.IsNullOrEmpty(messageType)) {
					logPrefix += ":{0}".Args(messageType);
				}
			}
		}
		return logPrefix;
	}

	/// <summary>
	/// The caller's description is appended after the prefix as "prefix:description"; a null or
	/// empty one leaves just the prefix.
	/// </summary>
	static PendingServerRequest<TRequest, TResponse> StartPendingRequest<TRequest, TResponse>(GSTypedRequest<TRequest, TResponse> request, Topic topic, string description, ResponseFlags flags, System.Action<TResponse> callback) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse {
		var logPrefix = request.LogPrefix();
		description = !string.IsNullOrEmpty(description) ? "{0}:{1}".Args(logPrefix, description) : logPrefix;
		var allowEmpty = (flags & ResponseFlags.AllowEmpty) != 0;
		var pending = new PendingServerRequest<TRequest, TResponse>(request, topic, description, allowEmpty, callback);
		if ((flags & ResponseFlags.ShowOverlay) != 0) {
			pending.StartWithOverlay();
		}
		else {
			pending.Start();
		}
		return pending;
	}
}
