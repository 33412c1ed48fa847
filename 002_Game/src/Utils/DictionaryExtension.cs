/*
 * Extension methods that delete dictionary entries by value instead of by key. RemoveAllWithValue
 * drops every entry whose value is the same object reference as the one given.
 * RemoveSingleItemWithValue drops only the first entry, in enumeration order, whose struct value
 * is equal to the one given.
 */
using System.Collections.Generic;

namespace Game.Utils {
public static class DictionaryExtension {
    public static void RemoveAllWithValue<KeyType, ValueType>(this Dictionary<KeyType, ValueType> dictionary, ValueType value)
            where ValueType : class {
        // Matching keys are gathered first and removed only after the loop ends, because removing
        // from a Dictionary while iterating it makes the enumerator throw.
        var removeKeys = new List<KeyType>();
        var removeItemCount = 0;

        foreach (var keyValuePair in dictionary) {
            // This checks reference identity, so a separate object with equal contents stays in
            // the dictionary.
            if (ReferenceEquals(keyValuePair.Value, value)) {
                removeKeys.Add(keyValuePair.Key);
                removeItemCount++;
            }
        }

        if (removeItemCount > 0) {
            for (var i = 0; i < removeItemCount; i++) {
                dictionary.Remove(removeKeys[i]);
            }

            removeKeys.Clear();
        }
    }

    public static void RemoveSingleItemWithValue<KeyType, ValueType>(this Dictionary<KeyType, ValueType> dictionary,
        ValueType value)
            where ValueType : struct {
        var found = false;
        KeyType keyToRemove = default(KeyType);

        foreach (var keyValuePair in dictionary) {
            // Equals compares struct values. When several entries match, only the first one the
            // enumerator reaches is removed.
            if (keyValuePair.Value.Equals(value)) {
                keyToRemove = keyValuePair.Key;
                found = true;
                break;
            }
        }

        if (found) dictionary.Remove(keyToRemove);
    }
}
}
