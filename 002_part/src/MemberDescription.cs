/*
 * Builds ildasm-style text signatures for reflected members. Signature dispatches on MemberType to
 * one formatter per kind; constructors and methods share MethodBase, and events and properties
 * take their modifiers from their accessor methods through MethodProtection. The backing-field and
 * accessor helpers go the other way, recognising auto-property backing fields and
 * get_/set_/add_/remove_ methods by name and looking up the member they belong to. With fullname
 * set, names are qualified by the declaring type's full name and types are printed in full; a
 * missing add accessor, nested type or recognisable access level throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

/// Provides output similar to "/l" listing in ildasm.exe
/// - All conventions from ildasm are followed except for custom attributes
/// - Allows extracting individual member (type) descriptions
/// - This is the new-ish way of doing things
public static class MemberDescription {
  /// <summary>
  /// Auto-property backing fields are named like "&lt;Speed&gt;k__BackingField"; these two strings
  /// are stripped to get back "Speed".
  /// </summary>
  private static readonly string BackingFieldPrefix = "<";
  private static readonly string BackingFieldSuffix = ">k__BackingField";
  private static readonly string GetAccessorPrefix = "get_";
  private static readonly string SetAccessorPrefix = "set_";
  private static readonly string AddAccessorPrefix = "add_";
  private static readonly string RemoveAccessorPrefix = "remove_";

  // Description for any MemberInfo
  public static string Signature(MemberInfo member, bool prefix = false, bool fullname = true) {
    string signature = string.Empty;
    // Kinds with no case here, such as TypeInfo, Custom or All, get a placeholder string rather
    // than an exception.
    switch (member.MemberType) {
      case global::System.Reflection.MemberTypes.Constructor:
        signature = Constructor(member as ConstructorInfo, fullname);
        break;
      case global::System.Reflection.MemberTypes.Event:
        signature = Event(member as EventInfo, fullname);
        break;
      case global::System.Reflection.MemberTypes.Field:
        signature = Field(member as FieldInfo, fullname);
        break;
      case global::System.Reflection.MemberTypes.Method:
        signature = Method(member as MethodInfo, fullname);
        break;
      // TypeInfo is deprecated; all hurrah!
      case global::System.Reflection.MemberTypes.NestedType:
        signature = NestedType(member, fullname);
        break;
      case global::System.Reflection.MemberTypes.Property:
        signature = Property(member as PropertyInfo, fullname);
        break;
      // NB: Ignoring Custom & All!
      default:
        signature = $"<{member.MemberType} unsupported> Name = {member.Name}";
        break;
    }

    // With prefix set the member kind leads the text, e.g. "Field " followed by the field
    // signature.
    if (prefix) {
      return $"{member.MemberType} {signature}";
    }

    return signature;
  }

  // C.f. https://docs.microsoft.com/en-us/dotnet/api/system.reflection.constructorinfo
  public static string Constructor(ConstructorInfo constructor, bool fullname = true) {
    // A constructor is shown under its declaring type's short name, and MethodBase receives a null
    // return type so no return type is printed.
    string name = constructor.DeclaringType.Name(false);
    string qualifiedName = fullname ? $"{constructor.DeclaringType.Name(true)}.{name}" : name;

    return MethodBase(constructor, null, qualifiedName, fullname);
  }

  // NB: As signalled by "add_Name" or "remove_Name"
  // NB: Cannot differentiate between "+=" and "-=" !
  public static string Event(EventInfo eventInfo, bool fullname = true) {
    // EventInfo carries no access flags, so the add accessor stands in: its protection and static
    // flag become the event's, and its single parameter's type is printed as the event's delegate
    // type.
    const BindingFlags Bindings = BindingFlags.Public | BindingFlags.NonPublic |
        BindingFlags.Instance | BindingFlags.Static;

    string accessorName = AddAccessorPrefix + eventInfo.Name;
    MethodInfo accessor = eventInfo.DeclaringType.GetMethod(accessorName, Bindings);
    if (accessor == null) {
      throw Debug.Exception("Failed to get \"{0}\" accessor for event \"{1}.{2}\"",
          accessorName, eventInfo.DeclaringType.Name(true), eventInfo.Name);
    }

    var descriptions = new List<string>() { MethodProtection(accessor) };
    if (accessor.IsStatic) {
      descriptions.Add("static");
    }
    descriptions.Add("event");

    ParameterInfo[] parameters = accessor.GetParameters();
    // An add accessor takes exactly the delegate being subscribed, so any other parameter count is
    // treated as an error.
    if (parameters.Length != 1) {
      throw Debug.Exception("Event accessor \"{0}.{1}\" has {2} parameters, not 1",
          eventInfo.DeclaringType.Name(true), accessorName, parameters.Length);
    }

    string returnType = parameters[0].ParameterType.Name(fullname);
    string name =
        fullname ? $"{eventInfo.DeclaringType.Name(true)}.{eventInfo.Name}" : eventInfo.Name;

    return $"{descriptions.Join(' ')} {returnType} {name}";
  }

  // Actually a backing field for an auto-property
  public static PropertyInfo FieldProperty(FieldInfo field) {
    // Worked example: "<Speed>k__BackingField" has 22 characters, minus 1 for the prefix and 16
    // for the suffix leaves 5, so Substring(1, 5) yields "Speed".
    string nameWithSuffix = field.Name;
    if (!nameWithSuffix.StartsWith(BackingFieldPrefix) ||
        !nameWithSuffix.EndsWith(BackingFieldSuffix)) {
      return null;
    }

    int length = nameWithSuffix.Length - BackingFieldPrefix.Length - BackingFieldSuffix.Length;
    string name = nameWithSuffix.Substring(BackingFieldPrefix.Length, length);

    const BindingFlags Bindings = BindingFlags.Public | BindingFlags.NonPublic |
        BindingFlags.Instance | BindingFlags.Static;
    PropertyInfo property = field.DeclaringType.GetProperty(name, Bindings);
    // A field shaped like a backing field whose property cannot be found logs a warning and still
    // returns null.
    if (property == null) {
      Debug.LogWarning("Failed to get property \"{0}\" in declaring type \"{1}\"",
          name, field.DeclaringType);
    }

    return property;
  }

  // If so, the full name will begin and end with those ill-formed brackets
  public static bool IsPropertyBackingField(FieldInfo field) {
    // Purely name-based: any field whose name fits the pattern and whose property is found counts.
    return FieldProperty(field) != null;
  }

  public static string Field(FieldInfo field, bool fullname = true) {
    // Access is tested from most to least common; any field matching none of the first four is
    // printed as protected.
    string protection = field.IsPublic ? "public" : field.IsPrivate ? "private" :
        field.IsAssembly ? "internal" : field.IsFamilyOrAssembly ? "protected internal" : "protected";
    string qualifiers = string.Empty;
    // Constants are also static, so const is checked first and only one of the two words is
    // printed.
    if (field.IsLiteral) {
      qualifiers = " const";
    } else if (field.IsStatic) {
      qualifiers = " static";
    }

    string name = fullname ? $"{field.DeclaringType.Name(true)}.{field.Name}" : field.Name;

    return $"{protection}{qualifiers} {field.FieldType.Name(fullname)} {name}";
  }

  // NB: Reutrns null if name doesn't suggest it could be an event accessor
  public static EventInfo MethodEvent(MethodInfo method, bool warnOnFail = true) {
    string methodName = method.Name;
    int prefixLength = 0;
    if (methodName.StartsWith(AddAccessorPrefix)) {
      prefixLength = AddAccessorPrefix.Length;
    } else if (methodName.StartsWith(RemoveAccessorPrefix)) {
      prefixLength = RemoveAccessorPrefix.Length;
    } else {
      // Methods without an add_ or remove_ prefix are rejected before any lookup.
      return null;
    }
    string name = method.Name.Substring(prefixLength);

    const BindingFlags Bindings = BindingFlags.Instance | BindingFlags.Static |
        BindingFlags.NonPublic | BindingFlags.Public;
    EventInfo accessor = method.DeclaringType.GetEvent(name, Bindings);
    // Null comes back both for non-matching names and for failed lookups; warnOnFail only decides
    // whether the latter is logged.
    if (accessor == null && warnOnFail) {
      Debug.LogWarning("Failed to get event \"{0}\" in declaring type \"{1}\"",
          name, method.DeclaringType);
    }

    return accessor;
  }

  // If so, the name will begin either BFV.AddAccessorPrefix or BFV.RemoveAccessorPrefix
  public static bool IsEventAccessor(MethodInfo method) {
    // Warnings are suppressed because this is used as a yes/no test over arbitrary methods.
    return MethodEvent(method, warnOnFail: false) != null;
  }

  // NB: Returns null if name doesn't suggest it could be a property accessor
  public static PropertyInfo MethodProperty(MethodInfo method, bool warnOnFail = true) {
    string methodName = method.Name;
    if (!methodName.StartsWith(GetAccessorPrefix) && !methodName.StartsWith(SetAccessorPrefix)) {
      return null;
    }
    // "get_" and "set_" are both four characters, so one length strips either, e.g. "set_Speed"
    // becomes "Speed".
    string name = method.Name.Substring(GetAccessorPrefix.Length);

    const BindingFlags Bindings = BindingFlags.Instance | BindingFlags.Static |
        BindingFlags.NonPublic | BindingFlags.Public;
    PropertyInfo accessor = method.DeclaringType.GetProperty(name, Bindings);
    if (accessor == null && warnOnFail) {
      Debug.LogWarning("Failed to get property \"{0}\" in declaring type \"{1}\"",
          name, method.DeclaringType);
    }

    return accessor;
  }

  // If so, the name will begin either BFV.GetAccessorPrefix or BFV.SetAccessorPrefix
  // NB: May throw AmbiguousMatchException from GetProperty()
  public static bool IsPropertyAccessor(MethodInfo method) {
    // Several properties sharing one name, such as overloaded indexers all named Item, make
    // GetProperty throw; that still proves the name belongs to a property, so true is returned.
    try {
      return MethodProperty(method, warnOnFail: false) != null;
    } catch (AmbiguousMatchException) {
      return true;
    }
  }

  // C.f. https://docs.microsoft.com/en-us/dotnet/api/system.reflection.methodinfo
  public static string Method(MethodInfo method, bool fullname = true) {
    string name = fullname ? $"{method.DeclaringType.Name(true)}.{method.Name}" : method.Name;
    return MethodBase(method, method.ReturnType, name, fullname);
  }

  // Derived from Method()
  private static string MethodBase(MethodBase method, Type returnType, string name,
      bool fullname = true) {
    // Modifiers are listed as protection, abstract, static, virtual; final virtual methods omit
    // "virtual", while abstract methods, which are also virtual, print both words.
    var descriptions = new List<string>() { MethodProtection(method) };
    if (method.IsAbstract) {
      descriptions.Add("abstract");
    }
    if (method.IsStatic) {
      descriptions.Add("static");
    }
    if (method.IsVirtual && !method.IsFinal) {
      descriptions.Add("virtual");
    }

    // Constructors pass a null return type, which leaves out the return segment and its leading
    // space.
    string returnString = returnType == null ? string.Empty : $" {returnType.Name(fullname)}";

    string genericString = string.Empty;
    if (method.IsGenericMethod) {
      var genericArgumentNames = new List<string>();
      var genericArguments = method.GetGenericArguments();
      foreach (Type generic in genericArguments) {
        // Open type parameters print their bare name such as T; closed type arguments are printed
        // through the Name extension.
        string argumentName =
            generic.IsGenericParameter ? generic.Name : generic.Name(fullname);
        genericArgumentNames.Add(argumentName);
      }
      genericString = $"<{genericArgumentNames.Join(", ")}>";
    }

    var parameterStrings = new List<string>();
    ParameterInfo[] parameters = method.GetParameters();
    foreach (ParameterInfo param in parameters) {
      parameterStrings.Add(ParameterString(param, fullname));
    }
    string arguments = parameterStrings.Join(", ");

    string qualifiers = descriptions.Join(' ');

    // Result layout is qualifiers, return type, name, generic list, then the comma-separated
    // parameter list in parentheses.
    return $"{qualifiers}{returnString} {name}{genericString}({arguments})";
  }

  // C.f. https://docs.microsoft.com/en-us/dotnet/api/system.type.isnested
  // - could find a way to determine full name using signature of enclosing type (only
  // complete & meaningful when own property?)
  public static string NestedType(MemberInfo member, bool fullname = true) {
    const BindingFlags BindingFlags = BindingFlags.Public | BindingFlags.NonPublic;
    // Only Public and NonPublic are passed, which is enough for GetNestedType; a type that cannot
    // be found throws instead of returning a placeholder.
    Type type = member.DeclaringType.GetNestedType(member.Name, BindingFlags);
    if (type == null) {
      throw Debug.Exception("Failed to get nested type \"{0}\" in reflected type \"{1}\"",
          member.Name, member.DeclaringType);
    }

    return type.Signature(fullname);
  }

  // Derived from Method()
  private static string ParameterString(ParameterInfo parameter, bool fullname) {
    // Both In and Out flags print "ref", In alone "in", Out alone "out", neither nothing.
    string qualifier = parameter.IsIn ? parameter.IsOut ? "ref " : "in " :
        parameter.IsOut ? "out " : string.Empty;
    Type type = parameter.ParameterType;
    string typeName = type.IsGenericParameter ? type.Name : type.Name(fullname);
    // Optional parameters get " = " plus RawDefaultValue rendered through ValueUtils.ToString.
    string defaultValue = parameter.IsOptional ?
        $" = {ValueUtils.ToString(parameter.RawDefaultValue)}" : string.Empty;

    return $"{qualifier}{typeName} {parameter.Name}{defaultValue}";
  }

  // C.f. https://docs.microsoft.com/en-us/dotnet/api/system.reflection.propertyinfo
  public static string Property(PropertyInfo property, bool fullname = true) {
    // Both accessors feed shared flags: any public accessor makes the property public, else any
    // non-public non-private one makes it protected, else private. An accessor whose own modifier
    // starts with that word drops it, so a public getter with a private setter keeps "private"
    // only on the set part; an internal accessor counts toward protected yet keeps "internal".
    var descriptions = new List<string>();
    bool isPublic = false;
    bool isProtected = false;
    bool isStatic = false;

    string[] getAccessor = CheckAccessor(property.GetGetMethod(nonPublic: true), "get",
        ref isPublic, ref isProtected, ref isStatic);
    string[] setAccessor = CheckAccessor(property.GetSetMethod(nonPublic: true), "set",
        ref isPublic, ref isProtected, ref isStatic);

    string visibility = isPublic ? "public" : isProtected ? "protected" : "private";
    if (getAccessor[0].StartsWith(visibility)) {
      getAccessor[0] = string.Empty;
    }
    if (setAccessor[0].StartsWith(visibility)) {
      setAccessor[0] = string.Empty;
    }

    descriptions.Add(visibility);
    if (isStatic) {
      descriptions.Add("static");
    }
    string qualifiers = descriptions.Join(' ');

    var returnType = property.PropertyType;
    string name = fullname ? $"{property.DeclaringType.Name(true)}.{property.Name}" : property.Name;
    string getString = getAccessor.Join();
    string setString = setAccessor.Join();

    return $"{qualifiers} {returnType.Name(fullname)} {name} {{ {getString}{setString}}}";
  }

  private static string[] CheckAccessor(MethodInfo accessor, string name, ref bool isPublic,
      ref bool isProtected, ref bool isStatic) {
    // A missing accessor leaves both strings empty and the flags untouched, so a get-only property
    // prints no set part.
    var result = new string[] { string.Empty, string.Empty };
    if (accessor != null) {
      isPublic |= accessor.IsPublic;
      isProtected |= !accessor.IsPublic && !accessor.IsPrivate;
      isStatic |= accessor.IsStatic;
      // Each piece ends with a space so the two accessors can be concatenated straight into the
      // braces.
      result[0] = $"{MethodProtection(accessor)} ";
      result[1] = $"{name}; ";
    }

    return result;
  }

  /// <summary>
  /// Checked in a fixed order; a method matching none of these, such as one that is private
  /// protected, reaches the throw.
  /// </summary>
  private static string MethodProtection(MethodBase method) {
    if (method.IsPublic) {
      return "public";
    }
    if (method.IsFamily) {
      return "protected";
    }
    if (method.IsAssembly) {
      return "internal";
    }
    if (method.IsFamilyOrAssembly) {
      return "protected internal";
    }
    if (method.IsPrivate) {
      return "private";
    }

    throw Debug.Exception("Can't work out protection for \"{0}.{1}\"",
        method.DeclaringType.Name(fullname: true), method.Name);
  }
}
