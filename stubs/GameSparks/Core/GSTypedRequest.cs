// Stand-in for the GameSparks SDK's GameSparks.Core.GSTypedRequest (no GameSparks server here): builds the request's JSON;
// Send's answer comes on the engine's next frame: a "timeout" error response, as the SDK gives when no server answers, unless a test answers.
using System;
using System.Collections.Generic;

namespace GameSparks.Core
{
	public class GSTypedRequest<TRequest, TResponse> where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse
	{
		protected readonly GSRequestData request = new GSRequestData();
		readonly Func<GSData, TResponse> makeResponse;
		int maxQueueTimeInSeconds;
		int maxResponseTimeInSeconds;

		protected GSTypedRequest(string requestType, Func<GSData, TResponse> makeResponse)
		{
			request.AddString("@class", "." + requestType);
			this.makeResponse = makeResponse;
		}

		public string JSONString
		{
			get { return request.JSON; }
		}

		public IDictionary<string, object> JSONData
		{
			get { return request.BaseData; }
		}

		public TRequest SetMaxQueueTimeInSeconds(int seconds)
		{
			maxQueueTimeInSeconds = seconds;
			return (TRequest)this;
		}

		public TRequest SetMaxResponseTimeInSeconds(int seconds)
		{
			maxResponseTimeInSeconds = seconds;
			return (TRequest)this;
		}

		public TRequest SetScriptData(GSData data)
		{
			request.AddObject("scriptData", data);
			return (TRequest)this;
		}

		public void Send(Action<TResponse> callback, Action<TResponse> errorCallback = null)
		{
			GSData answered = GS.TestResponder != null ? GS.TestResponder(request) : null;
			if (answered == null)
			{
				var error = new GSRequestData().AddString("error", "timeout");
				answered = new GSRequestData().AddString("@class", ((string)request.BaseData["@class"]).Replace("Request", "Response")).AddObject("error", error);
			}
			TResponse response = makeResponse(answered);
			UnityEngine.EngineLoop.Deliver(() =>
			{
				GS.Answered(response);
				Action<TResponse> handler = response.HasErrors ? (errorCallback ?? callback) : callback;
				if (handler != null)
				{
					handler(response);
				}
			});
		}
	}
}
