// Stand-in for the missing part of the LitJSON library: JsonData, one JSON value (object, array, string, number, bool).
// A JSON null inside an object or array is a null reference, as in LitJSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
	public class JsonData : IJsonWrapper, IEquatable<JsonData>
	{
		private enum Kind { None, Object, Array, String, Int, Long, Double, Boolean }

		private Kind kind;
		private OrderedDictionary<string, JsonData> objectValue;
		private List<JsonData> arrayValue;
		private string stringValue;
		private long longValue;
		private double doubleValue;
		private bool boolValue;

		public JsonData()
		{
		}

		public JsonData(bool boolean)
		{
			kind = Kind.Boolean;
			boolValue = boolean;
		}

		public JsonData(int number)
		{
			kind = Kind.Int;
			longValue = number;
		}

		public JsonData(long number)
		{
			kind = Kind.Long;
			longValue = number;
		}

		public JsonData(double number)
		{
			kind = Kind.Double;
			doubleValue = number;
		}

		public JsonData(string str)
		{
			kind = Kind.String;
			stringValue = str;
		}

		// -- Kinds --

		public bool IsObject { get { return kind == Kind.Object; } }
		public bool IsArray { get { return kind == Kind.Array; } }

		// -- Containers --

		public int Count
		{
			get
			{
				if (kind == Kind.Object)
				{
					return objectValue.Count;
				}
				if (kind == Kind.Array)
				{
					return arrayValue.Count;
				}
				throw new InvalidOperationException("JsonData instance is not a collection");
			}
		}

		public ICollection<string> Keys
		{
			get { return EnsureObject().Keys; }
		}

		public JsonData this[string key]
		{
			get { return EnsureObject()[key]; }
			set { EnsureObject()[key] = value; }
		}

		public JsonData this[int index]
		{
			get
			{
				if (kind == Kind.Object)
				{
					return objectValue.GetAt(index).Value;
				}
				return EnsureArray()[index];
			}
			set
			{
				if (kind == Kind.Object)
				{
					objectValue.SetAt(index, value);
					return;
				}
				EnsureArray()[index] = value;
			}
		}

		public int Add(object value)
		{
			var list = EnsureArray();
			list.Add(ToJsonData(value));
			return list.Count - 1;
		}

		public void Clear()
		{
			if (kind == Kind.Object)
			{
				objectValue.Clear();
			}
			else if (kind == Kind.Array)
			{
				arrayValue.Clear();
			}
		}

		public bool ContainsKey(string key)
		{
			return EnsureObject().ContainsKey(key);
		}

		public bool Contains(object obj)
		{
			if (kind == Kind.Object)
			{
				return obj is string && objectValue.ContainsKey((string)obj);
			}
			return EnsureArray().Contains(ToJsonData(obj));
		}

		public bool Remove(object obj)
		{
			if (kind == Kind.Object)
			{
				return obj is string && objectValue.Remove((string)obj);
			}
			return EnsureArray().Remove(ToJsonData(obj));
		}

		public bool TryGetValue<T>(string key, out T value, T defaultValue)
		{
			JsonData data;
			if (kind == Kind.Object && objectValue.TryGetValue(key, out data) && data != null)
			{
				try
				{
					value = (T)JsonMapper.ReadValue(typeof(T), data);
					return true;
				}
				catch (Exception)
				{
				}
			}
			value = defaultValue;
			return false;
		}

		// -- Conversions --

		// The game's fork reads numbers and booleans saved as such through (string) too (PlayerProfile "mrms", "hwbl", "rtac").
		public static explicit operator string(JsonData data)
		{
			if (data == null)
			{
				return null;
			}
			switch (data.kind)
			{
				case Kind.String: return data.stringValue;
				case Kind.Int:
				case Kind.Long: return data.longValue.ToString(CultureInfo.InvariantCulture);
				case Kind.Double: return data.doubleValue.ToString("R", CultureInfo.InvariantCulture);
				case Kind.Boolean: return data.boolValue ? "true" : "false";
			}
			throw new InvalidCastException("Instance of JsonData doesn't hold a string");
		}

		// -- Text --

		public string ToJson()
		{
			var writer = new JsonWriter();
			ToJson(writer);
			return writer.ToString();
		}

		public void ToJson(JsonWriter writer)
		{
			Write(this, writer);
		}

		internal static void Write(JsonData data, JsonWriter writer)
		{
			if (data == null)
			{
				writer.Write((string)null);
				return;
			}
			switch (data.kind)
			{
				case Kind.Object:
					writer.WriteObjectStart();
					foreach (var pair in data.objectValue)
					{
						writer.WritePropertyName(pair.Key);
						Write(pair.Value, writer);
					}
					writer.WriteObjectEnd();
					break;
				case Kind.Array:
					writer.WriteArrayStart();
					foreach (var item in data.arrayValue)
					{
						Write(item, writer);
					}
					writer.WriteArrayEnd();
					break;
				case Kind.String: writer.Write(data.stringValue); break;
				case Kind.Int: writer.Write((int)data.longValue); break;
				case Kind.Long: writer.Write(data.longValue); break;
				case Kind.Double: writer.Write(data.doubleValue); break;
				case Kind.Boolean: writer.Write(data.boolValue); break;
				default: writer.Write((string)null); break;
			}
		}

		public override string ToString()
		{
			switch (kind)
			{
				case Kind.Object:
				case Kind.Array: return ToJson();
				case Kind.None: return string.Empty;
			}
			return (string)this;
		}

		// -- Equality --

		public bool Equals(JsonData x)
		{
			if (x == null || x.kind != kind)
			{
				return false;
			}
			switch (kind)
			{
				case Kind.Object:
					if (x.objectValue.Count != objectValue.Count)
					{
						return false;
					}
					foreach (var pair in objectValue)
					{
						JsonData other;
						if (!x.objectValue.TryGetValue(pair.Key, out other) || !Equals(pair.Value, other))
						{
							return false;
						}
					}
					return true;
				case Kind.Array:
					if (x.arrayValue.Count != arrayValue.Count)
					{
						return false;
					}
					for (int i = 0; i < arrayValue.Count; i++)
					{
						if (!Equals(arrayValue[i], x.arrayValue[i]))
						{
							return false;
						}
					}
					return true;
				case Kind.String: return x.stringValue == stringValue;
				case Kind.Int:
				case Kind.Long: return x.longValue == longValue;
				case Kind.Double: return x.doubleValue.Equals(doubleValue);
				case Kind.Boolean: return x.boolValue == boolValue;
			}
			return true;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as JsonData);
		}

		public override int GetHashCode()
		{
			switch (kind)
			{
				case Kind.Object: return objectValue.Count;
				case Kind.Array: return arrayValue.Count;
				case Kind.String: return stringValue == null ? 0 : stringValue.GetHashCode();
				case Kind.Int:
				case Kind.Long: return longValue.GetHashCode();
				case Kind.Double: return doubleValue.GetHashCode();
				case Kind.Boolean: return boolValue.GetHashCode();
			}
			return 0;
		}

		// -- For the mapper --

		internal object NativeValue
		{
			get
			{
				switch (kind)
				{
					case Kind.String: return stringValue;
					case Kind.Int: return (int)longValue;
					case Kind.Long: return longValue;
					case Kind.Double: return doubleValue;
					case Kind.Boolean: return boolValue;
				}
				return null;
			}
		}

		internal IEnumerable<KeyValuePair<string, JsonData>> ObjectEntries
		{
			get { return EnsureObject(); }
		}

		internal IList<JsonData> ArrayItems
		{
			get { return EnsureArray(); }
		}

		internal static JsonData NewObject()
		{
			var data = new JsonData();
			data.EnsureObject();
			return data;
		}

		internal static JsonData NewArray()
		{
			var data = new JsonData();
			data.EnsureArray();
			return data;
		}

		private OrderedDictionary<string, JsonData> EnsureObject()
		{
			if (kind == Kind.None)
			{
				kind = Kind.Object;
				objectValue = new OrderedDictionary<string, JsonData>();
			}
			if (kind != Kind.Object)
			{
				throw new InvalidOperationException("Instance of JsonData is not a dictionary");
			}
			return objectValue;
		}

		private List<JsonData> EnsureArray()
		{
			if (kind == Kind.None)
			{
				kind = Kind.Array;
				arrayValue = new List<JsonData>();
			}
			if (kind != Kind.Array)
			{
				throw new InvalidOperationException("Instance of JsonData is not a list");
			}
			return arrayValue;
		}

		private static JsonData ToJsonData(object obj)
		{
			if (obj == null || obj is JsonData)
			{
				return (JsonData)obj;
			}
			if (obj is bool) return new JsonData((bool)obj);
			if (obj is int) return new JsonData((int)obj);
			if (obj is long) return new JsonData((long)obj);
			if (obj is double) return new JsonData((double)obj);
			if (obj is float) return new JsonData((double)(float)obj);
			if (obj is string) return new JsonData((string)obj);
			throw new ArgumentException("Unable to wrap the given object with JsonData");
		}

		// -- IList / IDictionary --

		bool IList.IsFixedSize { get { return false; } }
		bool IDictionary.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		bool IDictionary.IsReadOnly { get { return false; } }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }

		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = ToJsonData(value); }
		}

		object IDictionary.this[object key]
		{
			get { return this[(string)key]; }
			set { this[(string)key] = ToJsonData(value); }
		}

		ICollection IDictionary.Keys { get { return new List<string>(EnsureObject().Keys); } }
		ICollection IDictionary.Values { get { return new List<JsonData>(EnsureObject().Values); } }

		void IDictionary.Add(object key, object value)
		{
			EnsureObject().Add((string)key, ToJsonData(value));
		}

		void IList.Remove(object value)
		{
			Remove(value);
		}

		void IDictionary.Remove(object key)
		{
			Remove(key);
		}

		int IList.IndexOf(object value)
		{
			return EnsureArray().IndexOf(ToJsonData(value));
		}

		void IList.Insert(int index, object value)
		{
			EnsureArray().Insert(index, ToJsonData(value));
		}

		void IList.RemoveAt(int index)
		{
			if (kind == Kind.Object)
			{
				objectValue.RemoveAt(index);
				return;
			}
			EnsureArray().RemoveAt(index);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			if (kind == Kind.Object)
			{
				foreach (var pair in objectValue)
				{
					array.SetValue(new DictionaryEntry(pair.Key, pair.Value), index++);
				}
				return;
			}
			((ICollection)EnsureArray()).CopyTo(array, index);
		}

		IDictionaryEnumerator IDictionary.GetEnumerator()
		{
			return new EntryEnumerator(DictionaryEntries());
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			if (kind == Kind.Object)
			{
				return new EntryEnumerator(DictionaryEntries());
			}
			return EnsureArray().GetEnumerator();
		}

		private IEnumerable<DictionaryEntry> DictionaryEntries()
		{
			foreach (var pair in EnsureObject())
			{
				yield return new DictionaryEntry(pair.Key, pair.Value);
			}
		}

		private class EntryEnumerator : IDictionaryEnumerator
		{
			private readonly IEnumerator<DictionaryEntry> inner;

			public EntryEnumerator(IEnumerable<DictionaryEntry> entries)
			{
				inner = entries.GetEnumerator();
			}

			public object Current { get { return inner.Current; } }
			public DictionaryEntry Entry { get { return inner.Current; } }
			public object Key { get { return inner.Current.Key; } }
			public object Value { get { return inner.Current.Value; } }
			public bool MoveNext() { return inner.MoveNext(); }
			public void Reset() { inner.Reset(); }
		}
	}
}
