// Stand-in for the GameSparks SDK's GameSparks.Core.GSData (no GameSparks here): real JSON data over a dictionary, only the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace GameSparks.Core
{
	public class GSData
	{
		protected readonly IDictionary<string, object> _data;

		public GSData() : this(new Dictionary<string, object>())
		{
		}

		// Objects held directly in the data become GSData too, as the game's GSDataMapper and ToObject<Dictionary<string, GSData>> expect
		public GSData(IDictionary<string, object> data)
		{
			_data = data ?? new Dictionary<string, object>();
			foreach (var key in new List<string>(_data.Keys))
			{
				var inner = _data[key] as IDictionary<string, object>;
				if (inner != null)
				{
					_data[key] = new GSData(inner);
				}
			}
		}

		public IDictionary<string, object> BaseData
		{
			get { return _data; }
		}

		public string JSON
		{
			get { return GSJson.To(_data); }
		}

		public bool ContainsKey(string key)
		{
			return _data.ContainsKey(key);
		}

		object Get(string key)
		{
			object value;
			return _data.TryGetValue(key, out value) ? value : null;
		}

		static bool IsNumber(object value)
		{
			return value is long || value is int || value is double || value is float || value is decimal
				|| value is short || value is byte || value is uint || value is ulong || value is sbyte || value is ushort;
		}

		public string GetString(string key)
		{
			return Get(key) as string;
		}

		public int? GetInt(string key)
		{
			object value = Get(key);
			return IsNumber(value) ? Convert.ToInt32(value) : (int?)null;
		}

		public long? GetLong(string key)
		{
			object value = Get(key);
			return IsNumber(value) ? Convert.ToInt64(value) : (long?)null;
		}

		public long? GetNumber(string key)
		{
			return GetLong(key);
		}

		public float? GetFloat(string key)
		{
			object value = Get(key);
			return IsNumber(value) ? Convert.ToSingle(value) : (float?)null;
		}

		public double? GetDouble(string key)
		{
			object value = Get(key);
			return IsNumber(value) ? Convert.ToDouble(value) : (double?)null;
		}

		public bool? GetBoolean(string key)
		{
			object value = Get(key);
			return value is bool ? (bool)value : (bool?)null;
		}

		internal static GSData AsGSData(object value)
		{
			if (value is GSData)
			{
				return (GSData)value;
			}
			var dict = value as IDictionary<string, object>;
			return dict != null ? new GSData(dict) : null;
		}

		public GSData GetGSData(string key)
		{
			return AsGSData(Get(key));
		}

		public List<GSData> GetGSDataList(string key)
		{
			var list = Get(key) as IList;
			if (list == null)
			{
				return null;
			}
			var result = new List<GSData>();
			foreach (object item in list)
			{
				result.Add(AsGSData(item));
			}
			return result;
		}

		public List<string> GetStringList(string key)
		{
			var list = Get(key) as IList;
			if (list == null)
			{
				return null;
			}
			var result = new List<string>();
			foreach (object item in list)
			{
				result.Add(item as string);
			}
			return result;
		}

		public List<int> GetIntList(string key)
		{
			var list = Get(key) as IList;
			if (list == null)
			{
				return null;
			}
			var result = new List<int>();
			foreach (object item in list)
			{
				if (IsNumber(item))
				{
					result.Add(Convert.ToInt32(item));
				}
			}
			return result;
		}

		public override string ToString()
		{
			return JSON;
		}
	}
}
