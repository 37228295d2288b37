/*
 * Attributes that mark fields, properties and methods for a debug panel. They cover headers, edit
 * or view, buttons with arguments, and methods for init, opening or closing a section, and manual
 * drawing. DebugEdit can name a custom renderer type, which is checked when the attribute is
 * built.
 */
using System;
using UnityEngine;


[AttributeUsage(
	AttributeTargets.Method |
	AttributeTargets.Field |
	AttributeTargets.Property)]
public class DebugHeader : Attribute
{
	public readonly string Text;

	public DebugHeader(string text)
	{
		Text = text;
	}
}


[AttributeUsage(
	AttributeTargets.Method |
	AttributeTargets.Field |
	AttributeTargets.Property)]
public class DebugEdit : Attribute
{
	/// <summary>
	/// With no type given, RendererType stays null. A type not derived from some construction of
	/// DebugMember&lt;,&gt; throws.
	/// </summary>
	public DebugEdit(Type rendererType = null)
	{
		if (rendererType == null)
			return;

		System.Type baseRendererType = typeof(DebugMember<,>);
		if (!rendererType.IsSubclassOfRawGeneric(baseRendererType))
		{
			throw
				Debug.Exception(
					"Type {0} doesn't derive from {1}",
					TypeUtils.Name(rendererType, shortName: true),
					TypeUtils.Name(baseRendererType, shortName: true));
		}

		RendererType = rendererType;
	}

	public Type RendererType { get; private set; }
}


[AttributeUsage(
	AttributeTargets.Method |
	AttributeTargets.Field |
	AttributeTargets.Property)]
public class DebugView : Attribute { }


/// <summary>
/// AllowMultiple lets one method carry several buttons, each with its own name and parameters
/// array.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class DebugButton : Attribute
{
	public object[] Parameters;
	public string Name;

	public DebugButton(string name, params object[] parameters)
	{
		Name = name;
		Parameters = parameters;
	}
}


[AttributeUsage(
	AttributeTargets.Method |
	AttributeTargets.Field |
	AttributeTargets.Property)]
public class DebugPanelClassInstance : Attribute { }


[AttributeUsage(AttributeTargets.Method)]
public class DebugPanelInit : Attribute { }


[AttributeUsage(AttributeTargets.Method)]
public class DebugPanelSectionOpen : Attribute { }


[AttributeUsage(AttributeTargets.Method)]
public class DebugPanelManualGUI : Attribute
{
	/// <summary>
	/// A null or empty title leaves Foldout false and Title null, while any other text turns
	/// Foldout on with that title.
	/// </summary>
	public DebugPanelManualGUI(string foldoutTitle = null)
	{
		if (!string.IsNullOrEmpty(foldoutTitle))
		{
			Foldout = true;
			Title = foldoutTitle;
		}
	}

	public bool Foldout { get; private set; }
	public string Title { get; private set; }
}


[AttributeUsage(AttributeTargets.Method)]
public class DebugPanelSectionClose : Attribute { }


[AttributeUsage(
	AttributeTargets.Method |
	AttributeTargets.Field |
	AttributeTargets.Property)]
public class SliderAttribute : Attribute
{
	public SliderAttribute(float min, float max)
	{
		this.min = min;
		this.max = max;
	}

	public float min { get; private set; }
	public float max { get; private set; }
}
