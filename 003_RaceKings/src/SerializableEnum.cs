/*
 * Holds an enum value in a form Unity can serialize: the enum's type goes through SerializableType
 * and its value is kept as a name string. The Enum is rebuilt with Enum.Parse on the first read
 * after loading and then cached. Implicit conversions let it stand in for Enum.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableEnum
{
    public SerializableEnum() {}
    
    public SerializableEnum(Enum theEnum)
    {
        Enum = theEnum;
    }
    
    [SerializeField] string EnumStringName;
    [SerializeField] SerializableType EnumType = new SerializableType();
    [NonSerialized] Enum TheEnum;
    
    public Type Type
    {
        get { return EnumType.Type; }
    }

    public Enum Enum
    {
        get
        {
            if(TheEnum == null)
                TheEnum = (Enum)Enum.Parse(EnumType.Type, EnumStringName);
            return TheEnum;
        }
        set
        {
            EnumType.Type = value.GetType();
            TheEnum = value;
            // For a flags combination, ToString gives a comma-separated name such as "A, B", which
            // Enum.Parse accepts back.
            EnumStringName = value.ToString();
        }
    }
    
    public bool HasValue
    {
        get { return !string.IsNullOrEmpty(EnumStringName); }
    }
        
    public static implicit operator Enum(SerializableEnum theEnum)
    {
        // A null SerializableEnum here throws NullReferenceException.
        return theEnum.Enum;
    }
    
    public static implicit operator SerializableEnum(Enum theEnum)
    {
        return new SerializableEnum(theEnum);
    }   
}
