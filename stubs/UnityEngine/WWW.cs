// Stand-in for Unity's UnityEngine.WWW (no network here): every download fails, on the engine's next frame.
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
