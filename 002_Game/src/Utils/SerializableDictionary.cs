using System;
using System.Collections.Generic;

namespace Game.Utils
{
    /// <summary>
    /// A dictionary that a prefab's serialized fields can hold.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
