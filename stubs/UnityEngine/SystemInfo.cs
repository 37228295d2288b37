// Stand-in for Unity's UnityEngine.SystemInfo (no Unity here): this machine described plainly, a stable device id.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public sealed partial class SystemInfo
	{
		static string s_deviceId;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_deviceId == null)
				{
					var hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					s_deviceId = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return s_deviceId;
			}
		}

		public static string deviceModel { get { return "PC"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int processorFrequency { get { return 0; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVendor { get { return ""; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static int maxTextureSize { get { return 4096; } }
		public static bool supportsImageEffects { get { return false; } }
		public static bool SupportsTextureFormat(TextureFormat format) { return true; }
	}
}
