using System;

// Markers for the tabular (spreadsheet) view of data classes.
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class TabularDataAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class TabularIgnoreAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class TabularIncludeChildrenAttribute : Attribute
{
}
