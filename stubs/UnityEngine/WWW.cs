// Stand-in for Unity's UnityEngine.WWW and UnityEngine.Networking (no network here): every request fails, a WWW on the engine's next frame.
using System;
using System.Collections.Generic;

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

		public WWW(string url, byte[] postData) : this(url)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url)
		{
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			return new WWW(url);
		}

		public string url { get; }
		public bool isDone { get { return m_done; } }
		public float progress { get { return m_done ? 1f : 0f; } }
		public float uploadProgress { get { return 1f; } }
		public int bytesDownloaded { get { return 0; } }
		public string error { get { return m_done ? NoNetwork : null; } }
		public byte[] bytes { get { return new byte[0]; } }
		public string text { get { return ""; } }
		public AssetBundle assetBundle { get { return null; } }
		public Texture2D texture { get { return null; } }
		public Dictionary<string, string> responseHeaders { get { return new Dictionary<string, string>(); } }
		public override bool keepWaiting { get { return !m_done; } }

		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s);
		}

		public static string UnEscapeURL(string s)
		{
			return Uri.UnescapeDataString(s);
		}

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
		public bool isNetworkError { get { return error != null; } }
		public bool isHttpError { get { return false; } }
		public long responseCode { get { return 0; } }
		public float downloadProgress { get { return isDone ? 1f : 0f; } }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			isDone = true;
			error = "Cannot connect to destination host (no network in this build)";
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			op.Complete();
			return op;
		}

		public AsyncOperation Send()
		{
			return SendWebRequest();
		}

		public void SetRequestHeader(string name, string value)
		{
		}

		public void Dispose()
		{
		}
	}
}
