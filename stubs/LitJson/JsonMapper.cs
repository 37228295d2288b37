// Stand-in for the missing part of the LitJSON library: JsonMapper, maps objects to JSON text and back.
// Public fields and properties are mapped, [JsonIgnore] ones left out (per JsonIgnoreWhen), non-public ones with [JsonInclude] taken in;
// enums as numbers, DateTime as an invariant "s" string. The text is parsed by System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace LitJson
{
	public static class JsonMapper
	{
		private class Member
		{
			public string Name;
			public Type Type;
			public bool Export;
			public bool Import;
			public FieldInfo Field;
			public PropertyInfo Property;

			public object Get(object obj)
			{
				return Field != null ? Field.GetValue(obj) : Property.GetValue(obj, null);
			}

			public void Set(object obj, object value)
			{
				if (Field != null)
				{
					Field.SetValue(obj, value);
				}
				else
				{
					Property.SetValue(obj, value, null);
				}
			}
		}

		private const int MaxNestingDepth = 100;

		private static readonly Dictionary<Type, List<Member>> MemberCache = new Dictionary<Type, List<Member>>();

		// -- Public API --

		public static string ToJson(object obj)
		{
			var writer = new JsonWriter();
			WriteValue(obj, writer, 0);
			return writer.ToString();
		}

		public static JsonData ToObject(string json)
		{
			return Parse(json);
		}

		public static T ToObject<T>(string json)
		{
			return (T)ReadValue(typeof(T), Parse(json));
		}

		// -- Writing --

		private static void WriteValue(object obj, JsonWriter writer, int depth)
		{
			if (depth > MaxNestingDepth)
			{
				throw new JsonException("Max allowed object depth reached while trying to export from type " + obj.GetType());
			}

			if (obj == null)
			{
				writer.Write((string)null);
				return;
			}

			var jsonData = obj as JsonData;
			if (jsonData != null)
			{
				jsonData.ToJson(writer);
				return;
			}
			var wrapper = obj as IJsonWrapper;
			if (wrapper != null)
			{
				wrapper.ToJson(writer);
				return;
			}

			var type = obj.GetType();
			if (obj is string) { writer.Write((string)obj); return; }
			if (obj is bool) { writer.Write((bool)obj); return; }
			if (obj is int) { writer.Write((int)obj); return; }
			if (obj is long) { writer.Write((long)obj); return; }
			if (obj is double) { writer.Write((double)obj); return; }
			if (obj is float) { writer.Write((float)obj); return; }
			if (obj is decimal) { writer.Write((decimal)obj); return; }
			if (obj is ulong) { writer.Write((ulong)obj); return; }
			if (obj is byte || obj is sbyte || obj is short || obj is ushort || obj is uint)
			{
				writer.Write(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
				return;
			}
			if (obj is char) { writer.Write(obj.ToString()); return; }
			if (obj is DateTime)
			{
				writer.Write(((DateTime)obj).ToString("s", DateTimeFormatInfo.InvariantInfo));
				return;
			}
			if (obj is Enum)
			{
				var underlying = Enum.GetUnderlyingType(type);
				if (underlying == typeof(ulong))
				{
					writer.Write(Convert.ToUInt64(obj, CultureInfo.InvariantCulture));
				}
				else if (underlying == typeof(long) || underlying == typeof(uint))
				{
					writer.Write(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
				}
				else
				{
					writer.Write(Convert.ToInt32(obj, CultureInfo.InvariantCulture));
				}
				return;
			}

			var dictionary = obj as IDictionary;
			if (dictionary != null)
			{
				writer.WriteObjectStart();
				foreach (DictionaryEntry entry in dictionary)
				{
					writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					WriteValue(entry.Value, writer, depth + 1);
				}
				writer.WriteObjectEnd();
				return;
			}

			var enumerable = obj as IEnumerable;
			if (enumerable != null)
			{
				writer.WriteArrayStart();
				foreach (var item in enumerable)
				{
					WriteValue(item, writer, depth + 1);
				}
				writer.WriteArrayEnd();
				return;
			}

			writer.WriteObjectStart();
			foreach (var member in GetMembers(type))
			{
				if (member.Export)
				{
					writer.WritePropertyName(member.Name);
					WriteValue(member.Get(obj), writer, depth + 1);
				}
			}
			writer.WriteObjectEnd();
		}

		// -- Reading --

		private static JsonData Parse(string json)
		{
			if (json == null)
			{
				throw new ArgumentNullException("json");
			}
			try
			{
				var options = new System.Text.Json.JsonDocumentOptions
				{
					AllowTrailingCommas = true,
					CommentHandling = System.Text.Json.JsonCommentHandling.Skip,
					MaxDepth = MaxNestingDepth + 1,
				};
				using (var document = System.Text.Json.JsonDocument.Parse(json, options))
				{
					return FromElement(document.RootElement);
				}
			}
			catch (System.Text.Json.JsonException e)
			{
				throw new JsonException("Invalid JSON text: " + e.Message, e);
			}
		}

		private static JsonData FromElement(System.Text.Json.JsonElement element)
		{
			switch (element.ValueKind)
			{
				case System.Text.Json.JsonValueKind.Object:
					var obj = JsonData.NewObject();
					foreach (var property in element.EnumerateObject())
					{
						obj[property.Name] = FromElement(property.Value);
					}
					return obj;
				case System.Text.Json.JsonValueKind.Array:
					var array = JsonData.NewArray();
					foreach (var item in element.EnumerateArray())
					{
						array.ArrayItems.Add(FromElement(item));
					}
					return array;
				case System.Text.Json.JsonValueKind.String:
					return new JsonData(element.GetString());
				case System.Text.Json.JsonValueKind.Number:
					var text = element.GetRawText();
					int intValue;
					long longValue;
					if (text.IndexOfAny(new[] { '.', 'e', 'E' }) == -1)
					{
						if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
						{
							return new JsonData(intValue);
						}
						if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue))
						{
							return new JsonData(longValue);
						}
					}
					return new JsonData(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
				case System.Text.Json.JsonValueKind.True:
					return new JsonData(true);
				case System.Text.Json.JsonValueKind.False:
					return new JsonData(false);
			}
			return null;
		}

		internal static object ReadValue(Type type, JsonData data)
		{
			if (type == typeof(JsonData) || type == typeof(IJsonWrapper))
			{
				return data;
			}

			if (data == null)
			{
				if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
				{
					throw new JsonException("Can't assign null to an instance of type " + type);
				}
				return null;
			}

			type = Nullable.GetUnderlyingType(type) ?? type;

			if (data.IsArray)
			{
				return ReadArray(type, data);
			}
			if (data.IsObject)
			{
				return ReadObject(type, data);
			}
			return ReadPrimitive(type, data.NativeValue);
		}

		private static object ReadPrimitive(Type type, object value)
		{
			var valueType = value.GetType();
			if (type.IsAssignableFrom(valueType))
			{
				return value;
			}

			var isIntegral = value is int || value is long;
			if (type.IsEnum && isIntegral)
			{
				return Enum.ToObject(type, value);
			}
			if (isIntegral && (type.IsPrimitive && type != typeof(bool) && type != typeof(char) || type == typeof(decimal)))
			{
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			if (value is double && (type == typeof(float) || type == typeof(decimal)))
			{
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			var str = value as string;
			if (str != null && type == typeof(char) && str.Length == 1)
			{
				return str[0];
			}
			if (str != null && type == typeof(DateTime))
			{
				return Convert.ToDateTime(str, DateTimeFormatInfo.InvariantInfo);
			}
			throw new JsonException(string.Format("Can't assign value '{0}' (type {1}) to type {2}", value, valueType, type));
		}

		private static object ReadArray(Type type, JsonData data)
		{
			var items = data.ArrayItems;
			if (type == typeof(object))
			{
				return data;
			}
			if (type.IsArray)
			{
				var elementType = type.GetElementType();
				var array = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(ReadValue(elementType, items[i]), i);
				}
				return array;
			}

			var itemType = GenericArgument(type, typeof(ICollection<>), 0);
			if (type.IsInterface && itemType != null)
			{
				type = typeof(List<>).MakeGenericType(itemType);
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				var list = (IList)Activator.CreateInstance(type, true);
				foreach (var item in items)
				{
					list.Add(ReadValue(itemType ?? typeof(object), item));
				}
				return list;
			}
			var add = itemType != null ? type.GetMethod("Add", new[] { itemType }) : null;
			if (add != null && !type.IsAbstract)
			{
				var collection = Activator.CreateInstance(type, true);
				foreach (var item in items)
				{
					add.Invoke(collection, new[] { ReadValue(itemType, item) });
				}
				return collection;
			}
			throw new JsonException("Type " + type + " can't act as an array");
		}

		private static object ReadObject(Type type, JsonData data)
		{
			if (type == typeof(object))
			{
				return data;
			}

			var keyType = GenericArgument(type, typeof(IDictionary<,>), 0);
			var valueType = GenericArgument(type, typeof(IDictionary<,>), 1);
			if (type.IsInterface && keyType != null)
			{
				type = typeof(Dictionary<,>).MakeGenericType(keyType, valueType);
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				var dictionary = (IDictionary)Activator.CreateInstance(type, true);
				foreach (var entry in data.ObjectEntries)
				{
					dictionary[ReadKey(keyType ?? typeof(string), entry.Key)] = ReadValue(valueType ?? typeof(object), entry.Value);
				}
				return dictionary;
			}

			if (type.IsAbstract || type.IsPrimitive || type == typeof(string))
			{
				throw new JsonException("Type " + type + " can't act as an object");
			}
			var instance = Activator.CreateInstance(type, true);
			var members = GetMembers(type);
			foreach (var entry in data.ObjectEntries)
			{
				var member = members.Find(m => m.Name == entry.Key);
				if (member != null && member.Import)
				{
					member.Set(instance, ReadValue(member.Type, entry.Value));
				}
			}
			return instance;
		}

		private static object ReadKey(Type keyType, string key)
		{
			if (keyType == typeof(string) || keyType == typeof(object))
			{
				return key;
			}
			if (keyType.IsEnum)
			{
				return Enum.Parse(keyType, key);
			}
			return Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture);
		}

		// -- Reflection --

		private static Type GenericArgument(Type type, Type genericInterface, int index)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface)
			{
				return type.GetGenericArguments()[index];
			}
			foreach (var implemented in type.GetInterfaces())
			{
				if (implemented.IsGenericType && implemented.GetGenericTypeDefinition() == genericInterface)
				{
					return implemented.GetGenericArguments()[index];
				}
			}
			if (type.IsInterface && type.IsGenericType && genericInterface == typeof(ICollection<>))
			{
				var definition = type.GetGenericTypeDefinition();
				if (definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>))
				{
					return type.GetGenericArguments()[0];
				}
			}
			return null;
		}

		private static List<Member> GetMembers(Type type)
		{
			lock (MemberCache)
			{
				List<Member> members;
				if (!MemberCache.TryGetValue(type, out members))
				{
					members = FindMembers(type);
					MemberCache[type] = members;
				}
				return members;
			}
		}

		private static List<Member> FindMembers(Type type)
		{
			var members = new List<Member>();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				foreach (var field in t.GetFields(flags))
				{
					AddMember(members, field, field.FieldType, field.IsPublic, field.IsPublic);
				}
				foreach (var property in t.GetProperties(flags))
				{
					if (property.GetIndexParameters().Length > 0)
					{
						continue;
					}
					var getter = property.GetGetMethod(true);
					var setter = property.GetSetMethod(true);
					var isPublic = (getter != null && getter.IsPublic) || (setter != null && setter.IsPublic);
					if (!isPublic && property.GetCustomAttributes(typeof(JsonInclude), true).Length == 0)
					{
						continue;
					}
					AddMember(members, property, property.PropertyType, getter != null && (getter.IsPublic || !isPublic), setter != null);
				}
			}
			return members;
		}

		private static void AddMember(List<Member> members, MemberInfo info, Type memberType, bool canExport, bool canImport)
		{
			if (members.Exists(m => m.Name == info.Name))
			{
				return;
			}
			var included = info.GetCustomAttributes(typeof(JsonInclude), true).Length > 0;
			if (included)
			{
				canExport = canImport = true;
				var property = info as PropertyInfo;
				if (property != null)
				{
					canExport = property.GetGetMethod(true) != null;
					canImport = property.GetSetMethod(true) != null;
				}
			}
			if (!canExport && !canImport)
			{
				return;
			}
			foreach (JsonIgnore ignore in info.GetCustomAttributes(typeof(JsonIgnore), true))
			{
				if ((ignore.Usage & JsonIgnoreWhen.Serializing) != 0)
				{
					canExport = false;
				}
				if ((ignore.Usage & JsonIgnoreWhen.Deserializing) != 0)
				{
					canImport = false;
				}
			}
			members.Add(new Member
			{
				Name = info.Name,
				Type = memberType,
				Export = canExport,
				Import = canImport,
				Field = info as FieldInfo,
				Property = info as PropertyInfo,
			});
		}
	}
}
