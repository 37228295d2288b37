// Stand-in for Unity's Android Java bridge (no Java here): objects hold their class name, calls do nothing and return defaults
// (an empty Java object where a Java object is asked for).
using System;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
	}

	public class AndroidJavaObject : IDisposable
	{
		protected readonly string m_className;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Default<ReturnType>(); }
		public void CallStatic(string methodName, params object[] args) { }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Default<ReturnType>(); }
		public FieldType GetStatic<FieldType>(string fieldName) { return Default<FieldType>(); }
		public void Dispose() { }

		private static T Default<T>()
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default(T);
		}

		public override string ToString()
		{
			return m_className;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public sealed class AndroidJNIHelper
	{
		public static bool debug { get; set; }
	}
}
