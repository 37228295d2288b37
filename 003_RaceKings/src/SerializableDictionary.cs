using System;
using System.Collections.Generic;

// A dictionary that Unity can keep in a scene or prefab (concrete subclasses name the key and value types).
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
