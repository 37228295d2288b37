using System;
using System.Linq;

// Readable type names, with generic arguments written out as in C#: Dictionary<String, Int32>.
public static class TypeUtils
{
	public static string Name(Type type, bool shortName = false)
	{
		if (type == null)
		{
			return "null";
		}
		if (type.IsGenericParameter)
		{
			return type.Name;
		}
		string name = shortName || type.IsNested ? type.Name : type.FullName ?? type.Name;
		if (type.IsNested)
		{
			name = Name(type.DeclaringType, shortName) + "." + name;
		}
		if (!type.IsGenericType)
		{
			return name;
		}
		int tick = name.IndexOf('`');
		if (tick >= 0)
		{
			name = name.Substring(0, tick);
		}
		Type[] arguments = type.GetGenericArguments();
		return name + "<" + string.Join(", ", arguments.Select(argument => Name(argument, shortName))) + ">";
	}

	public static string Name<T>(bool shortName = false)
	{
		return Name(typeof(T), shortName);
	}
}

// The same names as extensions, where the flag asks for the full name instead.
public static class TypeNameExtensions
{
	public static string Name(this Type type, bool fullname)
	{
		return TypeUtils.Name(type, !fullname);
	}

	// A nested type described as a member: "public static class Name".
	public static string Signature(this Type type, bool fullname = true)
	{
		string protection = type.IsNestedPublic || type.IsPublic ? "public" : type.IsNestedFamily ? "protected" :
			type.IsNestedPrivate ? "private" : type.IsNestedFamORAssem ? "protected internal" : "internal";
		string kind = type.IsEnum ? "enum" : type.IsInterface ? "interface" : type.IsValueType ? "struct" :
			typeof(Delegate).IsAssignableFrom(type) ? "delegate" : type.IsAbstract && type.IsSealed ? "static class" :
			type.IsAbstract ? "abstract class" : "class";
		return string.Format("{0} {1} {2}", protection, kind, TypeUtils.Name(type, !fullname));
	}
}
