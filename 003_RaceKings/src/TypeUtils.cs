using System;
using System.Linq;

// Readable type names, with generic arguments written out as in C#: Dictionary<String, Int32>.
public static class TypeUtils
{
	public static string Name(this Type type, bool shortName = false)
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
