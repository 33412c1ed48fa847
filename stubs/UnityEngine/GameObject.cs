// Stand-in for UnityEngine.GameObject: components, activation with OnEnable/OnDisable, tags, layers and hierarchy cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        /// <summary>
        /// A blank stand-in for an asset: it gets any component that is asked of it (see AddPlaceholderComponent).
        /// </summary>
        internal bool IsPlaceholder;

        /// <summary>A loaded asset (a prefab) is outside the scene: never active in the hierarchy, found by no search.</summary>
        internal bool IsAsset;

        /// <summary>The keys that a placeholder prefab's serialized dictionaries and lists hold, as its inspector would list them.</summary>
        internal string[] PlaceholderKeys = new string[0];

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            EngineLoop.Register(this);
            AddComponent<Transform>();
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)Components[0];
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !IsAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string value) => tag == value;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            var wasActive = activeInHierarchy;
            _activeSelf = value;
            if (wasActive != activeInHierarchy)
                RefreshActivation();
        }

        internal void RefreshActivation()
        {
            foreach (var go in SelfAndDescendants().ToArray())
                foreach (var component in go.Components.ToArray())
                    component.HierarchyActivationChanged(go.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (!Components.Any(required.m_Type0.IsInstanceOfType))
                    AddComponent(required.m_Type0);
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.name = name;
            component.Owner = this;
            if (component is Transform && Components.Count > 0)
                Components[0] = ((Transform)component).TakeOver(transform);
            else
                Components.Add(component);
            if (IsPlaceholder)
                FillPlaceholderFields(component);
            if (activeInHierarchy)
                component.HierarchyActivationChanged(true);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            var found = Components.FirstOrDefault(type.IsInstanceOfType);
            if (found == null && IsPlaceholder && typeof(Component).IsAssignableFrom(type))
                found = AddComponent(type.IsAbstract ? EngineLoop.FindConcreteType(type) : type);
            return found;
        }

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>()
        {
            var found = GetComponentsInChildren<T>().FirstOrDefault();
            return found == null && IsPlaceholder ? GetComponent<T>() : found;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants().Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.Components).OfType<T>().ToArray();

        /// <summary>A cube gets a box collider as in Unity, a sphere a sphere collider, a quad or plane a mesh collider (the capsule and cylinder, unused, none).</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            primitive.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube)
                primitive.AddComponent<BoxCollider>();
            if (type == PrimitiveType.Sphere)
                primitive.AddComponent<SphereCollider>();
            if (type == PrimitiveType.Quad || type == PrimitiveType.Plane)
                primitive.AddComponent<MeshCollider>().MeshSize = type == PrimitiveType.Quad ? new Vector3(1, 1, 0) : new Vector3(10, 0, 10);
            return primitive;
        }

        public static GameObject FindGameObjectWithTag(string tag) =>
            EngineLoop.GameObjects.FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        internal IEnumerable<GameObject> SelfAndDescendants() =>
            new[] { this }.Concat(transform.Children.SelectMany(child => child.gameObject.SelfAndDescendants()));

        /// <summary>
        /// Null serialized Component and GameObject fields of a placeholder's component get the descendant named like
        /// the field (as a scene or prefab would wire it); else a field named "...Prefab" gets a blank prefab asset of its
        /// own, an engine component that is neither a transform nor a UI part, or one the object already carries, sits on
        /// the object itself, and the rest (a game view too) on a new blank child of that name, a UI object's with a
        /// RectTransform and the prefab's keys. An abstract field type gets its
        /// first concrete subclass. Arrays and other lists start empty, a list of components gets its items by the keys
        /// (FillPlaceholderItems), and a serializable class gets an instance filled
        /// the same way.
        /// </summary>
        private void FillPlaceholderFields(object component)
        {
            for (var type = component.GetType(); type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    if (typeof(IDictionary).IsAssignableFrom(field.FieldType) && field.FieldType.GetGenericArguments()[0] == typeof(string))
                    {
                        var dictionary = (IDictionary)(field.GetValue(component) ?? Activator.CreateInstance(field.FieldType));
                        FillPlaceholderEntries(dictionary, field.FieldType.GetGenericArguments()[1]);
                        field.SetValue(component, dictionary);
                        continue;
                    }
                    if (field.GetValue(component) != null)
                        continue;
                    if (field.FieldType.IsArray || (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                    {
                        var items = field.FieldType.IsArray ? Array.CreateInstance(field.FieldType.GetElementType(), 0) : (IList)Activator.CreateInstance(field.FieldType);
                        if (!field.FieldType.IsArray && typeof(Component).IsAssignableFrom(field.FieldType.GetGenericArguments()[0]))
                            FillPlaceholderItems(items, field.FieldType.GetGenericArguments()[0]);
                        field.SetValue(component, items);
                        continue;
                    }
                    if (field.FieldType.IsClass && field.FieldType.IsSerializable && field.FieldType != typeof(string) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        var value = Activator.CreateInstance(field.FieldType, true);
                        FillPlaceholderFields(value);
                        field.SetValue(component, value);
                        continue;
                    }
                    var fieldType = field.FieldType.IsAbstract ? EngineLoop.FindConcreteType(field.FieldType) : field.FieldType;
                    if (fieldType == null || (fieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(fieldType)))
                        continue;
                    var name = field.Name.TrimStart('_');
                    if (name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) && !SelfAndDescendants().Skip(1).Any(go => string.Equals(go.name, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        var prefab = new GameObject(name) { IsPlaceholder = true, IsAsset = true };
                        field.SetValue(component, fieldType == typeof(GameObject) ? prefab : prefab.GetComponent(fieldType));
                        continue;
                    }
                    if (typeof(Component).IsAssignableFrom(fieldType) && !typeof(Transform).IsAssignableFrom(fieldType) && !typeof(EventSystems.UIBehaviour).IsAssignableFrom(fieldType)
                        && (fieldType.Assembly == typeof(Component).Assembly || Components.Any(fieldType.IsInstanceOfType)) && !SelfAndDescendants().Skip(1).Any(go => string.Equals(go.name, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        field.SetValue(component, GetComponent(fieldType));
                        continue;
                    }
                    var child = SelfAndDescendants().Skip(1).FirstOrDefault(go => string.Equals(go.name, name, StringComparison.OrdinalIgnoreCase));
                    if (child == null)
                    {
                        child = new GameObject(name) { IsPlaceholder = true, PlaceholderKeys = PlaceholderKeys };
                        if (transform is RectTransform)
                            child.AddComponent<RectTransform>();
                        child.transform.SetParent(transform, false);
                    }
                    field.SetValue(component, fieldType == typeof(GameObject) ? child : child.GetComponent(fieldType) ?? child.AddComponent(fieldType));
                }
            }
        }

        /// <summary>
        /// Each key of the prefab gets an entry whose null component fields are filled: its first component field from a
        /// blank child named by the key (a button), the others each from a blank part of that child named by the field
        /// (its label and images).
        /// </summary>
        private void FillPlaceholderEntries(IDictionary dictionary, Type valueType)
        {
            foreach (var key in PlaceholderKeys.Concat(dictionary.Keys.Cast<string>()).Distinct().ToArray())
            {
                var child = SelfAndDescendants().Skip(1).FirstOrDefault(go => go.name == key);
                if (child == null)
                {
                    child = new GameObject(key) { IsPlaceholder = true };
                    child.transform.SetParent(transform, false);
                }
                if (typeof(Component).IsAssignableFrom(valueType))
                {
                    dictionary[key] = dictionary.Contains(key) && dictionary[key] != null ? dictionary[key] : child.GetComponent(valueType);
                    continue;
                }
                var entry = dictionary.Contains(key) && dictionary[key] != null ? dictionary[key] : Activator.CreateInstance(valueType);
                var fields = valueType.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(field => typeof(Component).IsAssignableFrom(field.FieldType)).ToArray();
                foreach (var entryField in fields.Where(field => field.GetValue(entry) == null))
                {
                    var part = entryField == fields[0] ? child : child.SelfAndDescendants().Skip(1).FirstOrDefault(go => go.name == entryField.Name);
                    if (part == null)
                    {
                        part = new GameObject(entryField.Name) { IsPlaceholder = true };
                        part.transform.SetParent(child.transform, false);
                    }
                    entryField.SetValue(entry, part.GetComponent(entryField.FieldType));
                }
                dictionary[key] = entry;
            }
        }

        /// <summary>
        /// Each key of the prefab gets an item of a list of components: a blank child named by the key whose null
        /// string fields hold the key (a tab's items with their resource ids), filled before it is enabled.
        /// </summary>
        private void FillPlaceholderItems(IList items, Type itemType)
        {
            foreach (var key in PlaceholderKeys)
            {
                var child = new GameObject(key) { IsPlaceholder = true, _activeSelf = false };
                child.transform.SetParent(transform, false);
                var item = child.GetComponent(itemType);
                foreach (var itemField in itemType.GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (itemField.FieldType == typeof(string) && itemField.GetValue(item) == null)
                        itemField.SetValue(item, key);
                items.Add(item);
                child.SetActive(true);
            }
        }

        internal GameObject Clone(Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneHierarchy(map);
            foreach (var pair in map)
                if (pair.Key is Component source)
                    CopyFields(source, pair.Value, map);
            clone.name = name + "(Clone)";
            clone.transform.SetParent(parent, worldPositionStays);
            clone.RefreshActivation();
            return clone;
        }

        private GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name) { layer = layer, tag = tag, IsPlaceholder = IsPlaceholder, PlaceholderKeys = PlaceholderKeys, _activeSelf = false };
            map[this] = clone;
            var sourceTransform = transform;
            if (sourceTransform.GetType() != typeof(Transform))
                clone.AddComponent(sourceTransform.GetType());
            clone.transform.CopyLocal(sourceTransform);
            map[sourceTransform] = clone.transform;
            foreach (var component in Components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.name = name;
                copy.Owner = clone;
                clone.Components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in sourceTransform.Children)
                child.gameObject.CloneHierarchy(map).transform.SetParent(clone.transform, false);
            clone._activeSelf = _activeSelf;
            return clone;
        }

        internal override void DestroyNow()
        {
            if (IsDestroyed)
                return;
            foreach (var child in transform.Children.ToArray())
                child.gameObject.DestroyNow();
            transform.SetParent(null, false);
            foreach (var component in Components.ToArray())
                component.DestroyNow();
            EngineLoop.Unregister(this);
            base.DestroyNow();
        }
    }
}
