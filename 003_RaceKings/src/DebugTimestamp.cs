/*
 * Presents an int member as a Unix timestamp: shown in the universal sortable "u" date format,
 * edited as a DateTime and converted back, reporting whether the editor changed it.
 */
using System.Reflection;
using UnityEngine;

public class DebugTimestamp<TClass>
: DebugMember<TClass, int>
where TClass : class
{
	public DebugTimestamp(MemberInfo member)
	: base(member)
	{ }

	public override void Show(TClass instance, int value) {
		GUILayout.Label(value.FromUnixTimestamp().ToString("u"));
	}

	public override bool Edit(TClass instance, ref int value) {
		var time = value.FromUnixTimestamp();
		var altered = DebugDateTime.Edit(ref time, GUI.skin.label);
		value = time.ToUnixTimestamp();
		return altered;
	}
}
