// Stand-in for UnityEngine.Object: names, instance ids, cloning and deferred destruction; a destroyed object equals null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId;
        private readonly int _instanceId = ++_nextInstanceId;

        internal bool IsDestroyed;

        public string name { get; set; }

        public int GetInstanceID() => _instanceId;

        /// <summary>
        /// Gives only the name; Unity's Object.ToString gives the name followed by the type in
        /// parentheses.
        /// </summary>
        public override string ToString() => name;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => _instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            if (original is GameObject go)
                return (T)(Object)go.Clone(parent, instantiateInWorldSpace);
            if (original is Component component)
                return (T)(Object)component.gameObject.Clone(parent, instantiateInWorldSpace).GetComponent(component.GetType());

            var copy = (T)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = Instantiate(original, parent, false);
            var transform = clone is GameObject go ? go.transform : ((Component)(Object)clone).transform;
            transform.position = position;
            transform.rotation = rotation;
            return clone;
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
                EngineLoop.QueueDestroy(obj);
        }

        /// <summary>
        /// Does nothing in this stub; Unity keeps the target alive when a new scene loads, but here
        /// SceneManager.LoadScene changes nothing anyway.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineLoop.GameObjects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.Components).OfType<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        internal virtual void DestroyNow() => IsDestroyed = true;

        /// <summary>
        /// Copies what Unity serializes: public and [SerializeField] fields, and all the state of the engine's own
        /// components but their place in the scene. References to objects inside the cloned hierarchy point at their
        /// copies; lists, arrays and dictionaries are copied.
        /// </summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                if (type == typeof(Component) || type == typeof(Transform))
                    continue;
                var engineType = type.Assembly == typeof(Object).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || (!engineType && !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null))
                        continue;
                    field.SetValue(target, CopyValue(field.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                case string _:
                    return value;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        listCopy.Add(CopyValue(item, map));
                    return listCopy;
                // Unity's serializer skips Dictionary fields, so a Unity clone keeps whatever
                // dictionary its constructor made; this stub copies the entries, with keys
                // unchanged and values remapped as above.
                case IDictionary dictionary when value.GetType().IsGenericType:
                    var dictionaryCopy = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dictionary)
                        dictionaryCopy[entry.Key] = CopyValue(entry.Value, map);
                    return dictionaryCopy;
            }

            var valueType = value.GetType();
            if (valueType.IsPrimitive || valueType.IsEnum || (!valueType.IsSerializable && valueType.Assembly != typeof(Object).Assembly)
                || (valueType.IsValueType && valueType.IsGenericType) || typeof(Delegate).IsAssignableFrom(valueType))
                return value;
            var copy = Activator.CreateInstance(valueType, true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
