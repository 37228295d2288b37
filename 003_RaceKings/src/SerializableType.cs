/*
 * Makes a Type serializable by storing its full name and resolving it back with Type.GetType. The
 * result is cached after the first read.
 */
using System;
using UnityEngine;

[Serializable] 
public class SerializableType
{
    public SerializableType() {}
    public SerializableType(Type type) { Type = type; }
    
    [SerializeField] string TypeName;
    Type TheType;
    
    public bool IsSet
    {
        get { return !string.IsNullOrEmpty(TypeName); }
    }
    
    public Type Type
    {
        get
        {
            if(TheType == null)
            {
                if(string.IsNullOrEmpty(TypeName))
                    throw new TypeUnsetException("Cannot get the type of a SerializableType if the type is unset.");
                // Type.GetType with a bare full name searches only the calling assembly and
                // mscorlib and returns null when nothing matches. A null result is not cached, so
                // the lookup is retried on the next read.
                TheType = Type.GetType(TypeName);
            }
            return TheType;
        }
        set
        {
            TheType = value;            
            // Assigning null throws here, because FullName is read from value.
            TypeName = value.FullName;
        }
    }
    
    public static implicit operator Type(SerializableType type)
    {
        return type.Type;
    }
    
    public static implicit operator SerializableType(Type type)
    {
        return new SerializableType(type);
    }
    
    public class TypeUnsetException : Exception
    {
        public TypeUnsetException() { }
        public TypeUnsetException(string message) : base(message) { }
    }
}
