using System;
using UnityEngine;

// Options of [DebuggableClass(...)]: which members the debug panel shows or edits besides those marked.
[Flags]
public enum DebugPanelFlags
{
	None = 0,
	StaticOnly = 1,
	ShowAllPublicFields = 2,
	EditAllPublicFields = 4,
	ShowAllPublicProperties = 8,
	EditAllPublicProperties = 16,
}

// Unity script execution order for the class (applied by the editor).
[AttributeUsage(AttributeTargets.Class)]
public class ScriptOrderAttribute : Attribute
{
	public readonly int Order;

	public ScriptOrderAttribute(int order)
	{
		Order = order;
	}
}

[AttributeUsage(AttributeTargets.Class)]
public class ScriptOrderExecuteBeforeAttribute : Attribute
{
	public readonly Type Other;

	public ScriptOrderExecuteBeforeAttribute(Type other)
	{
		Other = other;
	}
}

[AttributeUsage(AttributeTargets.Class)]
public class ScriptOrderExecuteAfterAttribute : Attribute
{
	public readonly Type Other;

	public ScriptOrderExecuteAfterAttribute(Type other)
	{
		Other = other;
	}
}

// The inspector shows the field only while the named bool member is true.
[AttributeUsage(AttributeTargets.Field)]
public class InspectorVisibleOnAttribute : PropertyAttribute
{
	public readonly string MemberName;

	public InspectorVisibleOnAttribute(string memberName)
	{
		MemberName = memberName;
	}
}

// The inspector offers only values of the given type for the field.
[AttributeUsage(AttributeTargets.Field)]
public class LimitToAttribute : PropertyAttribute
{
	public readonly Type Type;

	public LimitToAttribute(Type type)
	{
		Type = type;
	}
}
