/*
 * Defines a method attribute whose SkipCheck flag is false unless the constructor is passed true.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public class CollectionIndexAttribute : Attribute
{
	public readonly bool SkipCheck;
	
	public CollectionIndexAttribute()
	{	SkipCheck = false;
	}
	
	public CollectionIndexAttribute(bool skipCheck)
	{	SkipCheck = skipCheck;
	}
}
