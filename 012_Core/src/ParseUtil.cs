// Cell format of the data tables. A cell is text; a value of another type is read as its
// invariant-culture text.
//   number    invariant culture, '.' before decimals: 12, -3, 0.75
//   bool      true / false, any case
//   enum      member name, any case: Forward
//   Vector2Int, Vector2   "x,y": 2,3   0.5,1.5
//   Color     "#RRGGBB" or "#RRGGBBAA": #DDEFA3
//   list      entries separated by ';', each in the format above: 1,0;2,0   true;false;true
//             an empty cell is an empty list
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Reads table rows (keys are column names, values are cells) into typed values. The Try
    /// methods return false for a missing key or a cell that does not parse; the out forms then
    /// give the default, the ref forms leave the value as it was.
    /// </summary>
    public static class ParseUtil
    {
        private const char ListSeparator = ';';
        private const char VectorSeparator = ',';

        /// <summary>
        /// T is string, int, float, bool, Vector2Int, Vector2 or Color.
        /// </summary>
        public static bool TryGetValue<T>(this IDictionary d, string key, out T value)
        {
            value = default;
            return d.Contains(key) && TryParse(GetCell(d, key), out value);
        }

        /// <summary>
        /// A missing key gives null.
        /// </summary>
        public static bool TryGetArray<T>(this IDictionary d, string key, out T[] value)
        {
            value = null;
            if (!d.Contains(key))
            {
                return false;
            }

            var cell = GetCell(d, key);
            var entries = cell.Length == 0 ? Array.Empty<string>() : cell.Split(ListSeparator);
            var result = new T[entries.Length];
            for (var index = 0; index < entries.Length; index++)
            {
                if (!TryParse(entries[index], out result[index]))
                {
                    return false;
                }
            }
            value = result;
            return true;
        }

        /// <summary>
        /// Like TryGetArray, but a missing key gives an empty array. The flag is not used.
        /// </summary>
        public static bool TryGetArrayWithEmpty<T>(this IDictionary d, string key, out T[] value, bool flag)
        {
            if (TryGetArray(d, key, out value))
            {
                return true;
            }
            value = Array.Empty<T>();
            return false;
        }

        public static bool TryGetEnumValue<T>(this IDictionary d, string key, ref T value) where T : struct, Enum
        {
            return d.Contains(key) && GetCell(d, key).TryParseEnum(ref value);
        }

        /// <summary>
        /// Pairs the keys list with the values list by index into a new dictionary; the values
        /// list must be at least as long as the keys list.
        /// </summary>
        public static bool TryGetDictionary<TValue>(this IDictionary d, string keysKey, string valuesKey, ref Dictionary<string, TValue> value)
        {
            if (!d.TryGetArray(keysKey, out string[] keys) || !d.TryGetArray(valuesKey, out TValue[] values))
            {
                return false;
            }

            value = new Dictionary<string, TValue>();
            for (var index = 0; index < keys.Length; index++)
            {
                value[keys[index]] = values[index];
            }
            return true;
        }

        public static bool TryParseEnum<T>(this string s, ref T value) where T : struct, Enum
        {
            if (!Enum.TryParse(s, true, out T parsed))
            {
                return false;
            }
            value = parsed;
            return true;
        }

        /// <summary>
        /// ignoreCase is there because C# cannot overload on ref and out alone.
        /// </summary>
        public static bool TryParseEnum<T>(this string s, out T value, bool ignoreCase = true) where T : struct, Enum
        {
            return Enum.TryParse(s, ignoreCase, out value);
        }

        public static Vector2Int ParseVector2Int(this string s)
        {
            return TryParseVector2Int(s, out var value) ? value : throw new FormatException($"Not a Vector2Int cell: '{s}'");
        }

        /// <summary>
        /// Accepts ',' as well as '.' before the decimals, since the text may come from the
        /// current culture.
        /// </summary>
        public static float GetFloatByCulture(this string s)
        {
            return float.Parse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string GetCell(IDictionary d, string key)
        {
            return Convert.ToString(d[key], CultureInfo.InvariantCulture);
        }

        private static bool TryParse<T>(string cell, out T value)
        {
            var parsed = TryParse(cell, typeof(T), out var result);
            value = parsed ? (T) result : default;
            return parsed;
        }

        private static bool TryParse(string cell, Type type, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                value = cell;
            }
            else if (type == typeof(int) && int.TryParse(cell, NumberStyles.Integer, CultureInfo.InvariantCulture, out var intValue))
            {
                value = intValue;
            }
            else if (type == typeof(float) && TryParseFloat(cell, out var floatValue))
            {
                value = floatValue;
            }
            else if (type == typeof(bool) && bool.TryParse(cell, out var boolValue))
            {
                value = boolValue;
            }
            else if (type == typeof(Vector2Int) && TryParseVector2Int(cell, out var vector2IntValue))
            {
                value = vector2IntValue;
            }
            else if (type == typeof(Vector2) && TryParseVector2(cell, out var vector2Value))
            {
                value = vector2Value;
            }
            else if (type == typeof(Color) && TryParseColor(cell, out var colorValue))
            {
                value = colorValue;
            }
            return value != null;
        }

        private static bool TryParseFloat(string s, out float value)
        {
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static bool TryParseVector2Int(string s, out Vector2Int value)
        {
            value = default;
            var parts = s.Split(VectorSeparator);
            if (parts.Length != 2
                || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var x)
                || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var y))
            {
                return false;
            }
            value = new Vector2Int(x, y);
            return true;
        }

        private static bool TryParseVector2(string s, out Vector2 value)
        {
            value = default;
            var parts = s.Split(VectorSeparator);
            if (parts.Length != 2 || !TryParseFloat(parts[0], out var x) || !TryParseFloat(parts[1], out var y))
            {
                return false;
            }
            value = new Vector2(x, y);
            return true;
        }

        private static bool TryParseColor(string s, out Color value)
        {
            value = default;
            if (!s.StartsWith('#') || (s.Length != 7 && s.Length != 9)
                || !uint.TryParse(s.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgba))
            {
                return false;
            }

            if (s.Length == 7)
            {
                rgba = rgba << 8 | 0xFF;
            }
            value = new Color((rgba >> 24 & 0xFF) / 255f, (rgba >> 16 & 0xFF) / 255f, (rgba >> 8 & 0xFF) / 255f, (rgba & 0xFF) / 255f);
            return true;
        }
    }
}
