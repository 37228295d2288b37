/*
 * Attribute that tags a field with a KeyCode, read back through Key.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class KeyboardShortcut : Attribute
{
	public KeyCode Key { get; private set; }

	public KeyboardShortcut (KeyCode key)
	{
		Key = key;
	}
}
