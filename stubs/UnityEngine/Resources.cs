// Stand-in for Unity's UnityEngine.Resources (no Unity here): there are no assets, so nothing is found; requests finish at once.
using System;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return null; }
		public static T Load<T>(string path) where T : Object { return null; }

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest();
			r.Complete();
			return r;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }

		public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindAll(type, true).ToArray(); }
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindAll(typeof(T), true).Cast<T>().ToArray(); }

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}
}
