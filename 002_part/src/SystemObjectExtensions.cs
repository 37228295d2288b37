/*
 * Compares boxed objects by value when their types are only known at run time. TypelessEqual
 * settles nulls, IComparable values of the same runtime type and other value types, and returns
 * null when it cannot decide. The overload taking a Type then tries that type's public static
 * op_Equality, then a negated op_Inequality. Both overloads finally compare hash codes and log a
 * warning.
 */
using System;
using System.Reflection;

public static class SystemObjectExtensions
{
	public static bool EqualValue(this object lhs, object rhs)
	{
		bool? same = TypelessEqual(lhs, rhs);
		if (same.HasValue)
			return same.Value;
		
		Debug.LogWarning("Trying to compare two objects which aren't values or implement System.IComparable");
		
		return lhs.GetHashCode() == rhs.GetHashCode();
	}

	public static bool EqualValue(this object lhs, Type type, object rhs)
	{
		bool? same = TypelessEqual(lhs, rhs);
		if (same.HasValue)
			return same.Value;

		MethodInfo op = type.GetMethod("op_Equality", BindingFlags.Static | BindingFlags.Public);
		if (op != null)
		{
			return (bool)op.Invoke(null, new object[] { lhs, rhs });
		}
		
		op = type.GetMethod("op_Inequality", BindingFlags.Static | BindingFlags.Public);
		if (op != null)
		{
			return !(bool)op.Invoke(null, new object[] { lhs, rhs });
		}

		Debug.LogWarning("Trying to compare two objects of type {0}, which aren't values " +
						 "or implement System.IComparable, operator== or operator!=", type);
		
		return lhs.GetHashCode() == rhs.GetHashCode();
	}
	
	private static bool? TypelessEqual(object lhs, object rhs)
	{
		if (lhs == null)
			return rhs == null;
		
		if (rhs == null)
			return false;
		
		IComparable comparable = lhs as IComparable;
		if (comparable != null)
			return lhs.GetType() == rhs.GetType() && comparable.CompareTo(rhs) == 0;
		
		// struct myself!
		ValueType valueType = lhs as ValueType;
		if (valueType != null)
			return valueType.Equals(rhs);
		
		return null;
	}
}
