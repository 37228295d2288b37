using Fabric.Crashlytics;
using GameSparks.Core;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

//----------------------------------------------------------------------------------------------------

public class GSDataMapper
{
	/// <summary>
	/// Copies GSData into typed objects by reflection, matching dictionary keys to member names.
	/// Errors are logged and reported but never stop the mapping; the affected value comes back as
	/// null.
	/// </summary>
	private const Topic LogTopic = Topic.Config;

	//----------------------------------------------------------------------------------------------------

	private List<Scope> Scopes;

	//----------------------------------------------------------------------------------------------------

	public GSDataMapper()
	{
		Scopes = new List<Scope>();
	}

	//----------------------------------------------------------------------------------------------------

	public T Map<T>(GSData data) where T : class, new()
	{
		// Null input logs an error and returns null rather than an empty object.
		if (data == null)
		{
			Error("Requested mapping of null GSData object");
			return null;
		}

		// Create an object of the requested value
		T result = new T();

		// T's parameterless constructor has already run, so members absent from data keep the
		// values it set.
		MapObject(data.BaseData, typeof(T), result);

		return result;
	}

	//----------------------------------------------------------------------------------------------------
	// This populates fields and properties where a member with the same name
	// exists in the supplied dictionary.  If the member has a [JsonIgnore] attribute with a usage including
	// [JsonIgnoreWhen.Deserializing], it is ignored.  Conversely if it has a [JsonInclude] attribute, it is
	// always mapped, including if it's a private member.

	private void MapObject(IDictionary<string, object> data, Type destType, object obj)
	{
		using (new Scope(this, "Object", destType))
		{
			// Only an exact Dictionary<,> is filled entry by entry. Other dictionary types fall
			// through to member mapping.
			if (destType.IsGenericType && (destType.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
			{
				Type[] args = destType.GetGenericArguments();

				if (args[0] == typeof(string))
				{
					MapDictionary(data, args[1], obj as IDictionary);
				}
				else
				{
					// A non-string key type logs an error and leaves the dictionary empty.
					Error("Can't map GSData to {0} as the key type isn't a string", TypeUtils.Name(destType));
				}
			}
			else
			{
				MapObjectMembers(data, destType, obj);
			}
		}
	}

	//----------------------------------------------------------------------------------------------------

	private void MapDictionary(IDictionary<string, object> data, Type valueType, IDictionary dict)
	{
		// Map elements of the destination dictionary
		foreach (KeyValuePair<string, object> entry in data)
		{
			using (new Scope(this, "Key", entry.Key))
			{
				// Uses the indexer, so an existing key is overwritten rather than throwing.
				dict[entry.Key] = MapValue(valueType, entry.Value);
			}
		}
	}

	//----------------------------------------------------------------------------------------------------

	private void MapArray(List<object> data, Type elementType, IList list)
	{
		// Map elements of the destination array
		int length = data.Count;
		
		for (int i = 0; i < length; i++)
		{
			using (new Scope(this, "Element", i))
			{
				// The array was created with exactly data.Count slots, so indexing stays in range.
				list[i] = MapValue(elementType, data[i]);
			}
		}
	}

	//----------------------------------------------------------------------------------------------------

	private void MapList(List<object> data, Type elementType, IList list)
	{
		// Map elements of the destination list
		int length = data.Count;
		
		for (int i = 0; i < length; i++)
		{
			using (new Scope(this, "Element", i))
			{
				// The list was created with capacity data.Count but a count of zero, so elements
				// must be appended. Indexing would throw.
				list.Add(MapValue(elementType, data[i]));
			}
		}
	}

	//----------------------------------------------------------------------------------------------------

	private void MapObjectMembers(IDictionary<string, object> data, Type destType, object obj)
	{
		// Alongside Instance, FlattenHierarchy has no effect. Private members declared on base
		// classes are not returned, so they are never mapped, even with [JsonInclude].
		const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy;

		MemberInfo[] members = destType.GetMembers(flags);

		foreach (var member in members)
		{
			bool isField = (member.MemberType == MemberTypes.Field);
			bool isProperty = (member.MemberType == MemberTypes.Property);

			if (!isField && !isProperty)
				continue;

			// See if this member should be serialised - we need to include those with the [JsonInclude]
			// attribute, and exclude those with a [JsonIgnore] attribute that specifies deserialising

			bool shouldSerialise = SerialiseMember(member);

			if (!shouldSerialise)
				continue;

			string memberName = member.Name;
			
			// Does the dictionary contain a matching key?

			if (!data.ContainsKey(memberName))
				continue;

			// Reached only when the key exists. Keys with no matching member are ignored, and
			// members with no key keep their constructed value.
			object memberValue = data[memberName];

			if (isField)
			{
				SetField(member as FieldInfo, memberValue, obj);
			}
			else
			{
				SetProperty(member as PropertyInfo, memberValue, obj);
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// We check for the [JsonInclude] and [JsonIgnore] attributes we use to explicitly include and exclude members from being
	// serialised, even if they're private.  If neither are present, we serialise them if they're publicly readable or writable,
	// which is true for public members.  Other (non-visible) members are ignored.

	private bool SerialiseMember(MemberInfo member)
	{
		// The ignore check runs first, so a member with both attributes is skipped. An ignore
		// usage limited to serializing does not exclude it here.
		var ignoreAttributes = member.GetAttributes<JsonIgnore>(true);
		
		foreach (var ignoreAttribute in ignoreAttributes)
		{
			if ((ignoreAttribute.Usage & JsonIgnoreWhen.Deserializing) != 0)
			{
				Info("Skipping member {0} as it's got a LitJson.JsonIgnore attribute with JsonIgnoreWhen.Deserializing set", member.Name.Quote());
				return false;
			}
		}
		
		int includeAttributesLength = member.GetAttributes<JsonInclude>(true).Length;
		
		if (includeAttributesLength > 0)
		{
			Info("Including member {0} as it's got a LitJson.JsonInclude attribute", member.Name.Quote());
			return true;
		}
		
		if (member is FieldInfo)
		{
			// Non-public fields without [JsonInclude] are skipped.
			return (member as FieldInfo).IsPublic;
		}
		else
		{
			PropertyInfo asProperty = member as PropertyInfo;
			
			// The parameterless overloads return only public accessors, so a property qualifies if
			// either accessor is public.
			MethodInfo getMethod = asProperty.GetGetMethod();
			MethodInfo setMethod = asProperty.GetSetMethod();
			
			return ((getMethod != null) && getMethod.IsPublic) || ((setMethod != null) && setMethod.IsPublic);
		}
	}

	//----------------------------------------------------------------------------------------------------

	private void SetField(FieldInfo field, object value, object obj)
	{
		using (new Scope(this, "Field", field))
		{
			object valueToAssign = MapValue(field.FieldType, value);
			field.SetValue(obj, valueToAssign);
		}
	}

	//----------------------------------------------------------------------------------------------------

	private void SetProperty(PropertyInfo property, object value, object obj)
	{
		using (new Scope(this, "Property", property))
		{
			object valueToAssign = MapValue(property.PropertyType, value);
			property.SetValue(obj, valueToAssign, null);
		}
	}

	//----------------------------------------------------------------------------------------------------

	private object MapValue(Type destType, object value)
	{
		// The destination expects this type

		if (value == null)
		{
			// Can't have a null field or property of a value type

			if (destType.IsSubclassOf(typeof(ValueType)))
			{
				// This is only logged; null is still returned for the value type.
				Error("Got null for value type {0}", TypeUtils.Name(destType));
			}

			return null;
		}

		Type valueType = value.GetType();

		if (valueType == destType)
		{
			// The type we've got is spot on
			Info("Value: {0} {1}", TypeUtils.Name(destType), ValueUtils.ToString(value));
			return value;
		}

		// We're a bit more lenient when it comes to numeric types as JSON thinks they're all doubles

		if (valueType == typeof(double))
		{
			object result = null;
			
			// Convert rounds to nearest with ties to even: 2.5 gives 2, 3.5 gives 4 and -1.5 gives
			// -2. Out-of-range values throw OverflowException for int and long.
			if (destType == typeof(int))
			{
				result = Convert.ToInt32(value);
			}
			else if (destType == typeof(float))
			{
				result = Convert.ToSingle(value);
			}
			else if (destType == typeof(long))
			{
				result = Convert.ToInt64(value);
			}
			else
			{
				// Other targets such as short or decimal log an error and yield null.
				Error("Unsupported destination type {0} for numeric value", TypeUtils.Name(destType));
			}

			Info("Value: {0} {1}", TypeUtils.Name(destType), ValueUtils.ToString(result));
			return result;
		}

		if (valueType == typeof(GSData))
		{
			// destType needs a parameterless constructor, otherwise Activator throws.
			object result = Activator.CreateInstance(destType);
			MapObject((value as GSData).BaseData, destType, result);
			return result;
		}

		if (valueType == typeof(Dictionary<string, object>))
		{
			object result = Activator.CreateInstance(destType);
			MapObject(value as Dictionary<string, object>, destType, result);
			return result;
		}

		if (valueType == typeof(List<object>))
		{
			if (destType.IsArray)
			{
				int rank = destType.GetArrayRank();

				// Jagged arrays have rank 1 and recurse per element. True multi-dimensional arrays
				// are rejected.
				if (rank != 1)
				{
					Error("Don't know how to convert a list to an array with {0} dimensions", rank);
					return null;
				}

				Type elementType = destType.GetElementType();

				var values = value as List<object>;

				// For an array type this argument is the length.
				object result = Activator.CreateInstance(destType, values.Count);
				MapArray(values, elementType, result as IList);

				return result;
			}

			if (destType.IsGenericType && (destType.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type elementType = destType.GetGenericArguments()[0];

				List<object> values = value as List<object>;

				// Map elements of the destination list
				object result = Activator.CreateInstance(destType, values.Count);
				MapList(values, elementType, result as IList);

				return result;
			}

			Error("Don't know how to convert a list to {0}", TypeUtils.Name(destType));
			return null;
		}

		Error("Don't know how to coerce {0} to {1}", TypeUtils.Name(valueType), TypeUtils.Name(destType));

		return null;
	}

	//----------------------------------------------------------------------------------------------------
	// Logging and error functions

	private void Info(string format, params object[] args)
	{
	}

	private void Warn(string format, params object[] args)
	{
		Debug.LogWarning(LogTopic, "{0} at:\n{1}", format.Args(args), Location());
	}

	private void Error(string format, params object[] args)
	{
		string shortDescription = "{0} at:\n{1}".Args(format.Args(args), Location());

		Debug.LogError(LogTopic, shortDescription);

		// Each error is also recorded in Crashlytics with the current stack trace, and mapping
		// carries on afterwards.
		Crashlytics.RecordCustomException("GSDataMapper Error", shortDescription, new StackTrace(true));
	}

	private string Location()
	{
		// Lists scopes outermost first, indented three spaces per depth, so depth 1 gets 3 spaces
		// and depth 2 gets 6. With no scope open the text is "Top level".
		int count = Scopes.Count;

		if (count == 0)
			return "Top level";

		List<string> lines = new List<string>();

		for (int i = 0; i < count; i++)
		{
			lines.Add("{0}{1}".Args(Indent(i + 1), Scopes[i].Location()));
		}

		return lines.Join("\n");
	}

	private string Indent(int level)
	{
		return new string(' ', level * 3);
	}

	//----------------------------------------------------------------------------------------------------
	// Scope for logging

	private class Scope : IDisposable
	{
		private GSDataMapper Mapper;
		private string       Kind;
		private object       Context;

		/// <summary>
		/// Pushes itself on construction and pops on Dispose, so each scope must live in a using
		/// block to keep the stack matched.
		/// </summary>
		public Scope(GSDataMapper mapper, string kind, object context)
		{
			Kind    = kind;
			Context = context;

			Mapper = mapper;

			// Logged before the push, so this line shows only this scope's own description.
			if (Debug.Enabled(GSDataMapper.LogTopic))
			{
				Mapper.Info(Location());
			}

			Mapper.Scopes.Add(this);
		}

		public string Location()
		{
			string description = null;

			if (Context is Type)
			{
				description = TypeUtils.Name(Context as Type);
			}
			else
			if (Context is MemberInfo)
			{
				description = MemberDescription.Signature(Context as MemberInfo, false, true);
			}
			else
			{
				description = ValueUtils.ToString(Context);
			}

			return "{0}: {1}".Args(Kind, description);
		}

		public void Dispose()
		{
			// Removes the last entry. This relies on scopes closing in reverse order of opening,
			// which nested using blocks guarantee.
			Mapper.Scopes.RemoveLast();
		}
	}
}
