// Stand-in for Unity's UnityEngine.WWW and UnityEngine.Networking (no network here): every request fails, a WWW on the engine's next frame.
using System;

namespace UnityEngine
{
	public partial class WWW : CustomYieldInstruction, IDisposable
	{
		const string NoNetwork = "Cannot connect to destination host (no network in this build)";

		bool m_done;

		public WWW(string url)
		{
			this.url = url;
			EngineLoop.Deliver(() => m_done = true);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public string url { get; }
		public bool isDone { get { return m_done; } }
		public float progress { get { return m_done ? 1f : 0f; } }
		public string error { get { return m_done ? NoNetwork : null; } }
		public byte[] bytes { get { return new byte[0]; } }
		public string text { get { return ""; } }
		public AssetBundle assetBundle { get { return null; } }
		public Texture2D texture { get { return null; } }
		public override bool keepWaiting { get { return !m_done; } }

		public void Dispose()
		{
		}
	}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET");
		}

		public string url { get; set; }
		public string method { get; set; }
		public bool isDone { get; private set; }
		public string error { get; private set; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			isDone = true;
			error = "Cannot connect to destination host (no network in this build)";
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			op.Complete();
			return op;
		}

		public void Dispose()
		{
		}
	}
}
