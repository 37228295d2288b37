/*
 * Reflection helpers for assignability, implicit conversion, attribute lookup and generic
 * ancestry. CanConvertTo and ConvertTo share one rule: plain assignability first, then a
 * user-defined implicit operator found by GetImplicitConverter.
 */
using System;
using System.Linq;
using System.Reflection;

public static class TypeExtensions
{
    public static bool CanConvertTo<TTarget>(this Type sourceType)
    {
        return sourceType.IsAssignableTo<TTarget>() || sourceType.HasImplicitConversion<TTarget>();
    }

    public static TTarget ConvertTo<TTarget>(this Type sourceType, object value)
    {
        if (sourceType.IsAssignableTo<TTarget>())
            return (TTarget)value;

        // Only an operator declared on the source type is found, so one declared on TTarget makes
        // this throw; the operator is static, hence the null instance passed to Invoke.
        var converter = sourceType.GetImplicitConverter(typeof(TTarget));
        if (converter == null)
            throw Debug.ArgumentException("sourceType", "Can't assign or implicitly cast {0} to {1}", TypeUtils.Name(sourceType, true), TypeUtils.Name<TTarget>(true));

        return (TTarget)converter.Invoke(null, new[] { value });
    }

    public static T GetClassAttribute<T>(this Type type, bool inherit = true) where T : Attribute
    {
        var attrs = type.GetAttributes<T>(inherit);
        return attrs.Length > 0 ? attrs[0] : null;
    }

    public static T[] GetClassAttributes<T>(this Type type, bool inherit = true) where T : Attribute
    {
        return (T[])type.GetCustomAttributes(typeof(T), inherit);
    }

    public static bool HasImplicitConversion<TTarget>(this Type sourceType)
    {
        return sourceType.GetImplicitConverter(typeof(TTarget)) != null;
    }

    public static bool IsAssignableFrom<TSource>(this Type targetType)
    {
        return targetType.IsAssignableFrom(typeof(TSource));
    }

    public static bool IsAssignableTo<TTarget>(this Type sourceType)
    {
        return typeof(TTarget).IsAssignableFrom(sourceType);
    }

    public static bool IsAssignableTo(this Type sourceType, Type targetType)
    {
        return targetType.IsAssignableFrom(sourceType);
    }

    /// <summary>
    /// Matches any implemented interface whose open definition is generic, e.g. IEnumerable&lt;&gt;
    /// for List&lt;int&gt;.
    /// </summary>
    public static bool ImplementsGenericInterface(this Type type, Type generic)
    {
        var interfaces = type.GetInterfaces();
        return interfaces.Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == generic);
    }

    /// <summary>
    /// Climbs base classes, comparing each one's open generic definition, or the type itself when
    /// not generic, with generic; e.g. List&lt;int&gt; against typeof(List&lt;&gt;) returns
    /// List&lt;int&gt;. Interfaces are not searched, and reaching object ends the walk with null.
    /// </summary>
    public static Type GetGenericAncestor(this Type type, Type generic)
    {
        while (type != null && type != typeof(object))
        {
            var isGeneric = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
            if (generic == isGeneric)
                return type;

            type = type.BaseType;
        }
        return null;
    }

    public static bool IsSubclassOfRawGeneric(this Type type, Type generic)
    {
        return type.GetGenericAncestor(generic) != null;
    }

    private static MethodInfo GetImplicitConverter(this Type sourceType, Type targetType)
    {
        var methods = sourceType.GetMethods(BindingFlags.Static | BindingFlags.Public);
        for (int count = methods.Length, i = 0; i < count; i++)
        {
            var candidate = methods[i];
            // Requires an exact return type and exactly one parameter of exactly the source type,
            // so operators taking a base type or returning a derived type are skipped.
            if (candidate.Name != "op_Implicit" || candidate.ReturnType != targetType)
                continue;

            var parameters = candidate.GetParameters();
            if (parameters.Length == 1 && parameters[0].ParameterType == sourceType)
                return candidate;
        }
        return null;
    }
}
