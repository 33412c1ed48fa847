// Stand-in for UnityEngine.GameObject: components, activation with OnEnable/OnDisable, tags, layers and hierarchy cloning.
using System;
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
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.name = name;
            component.Owner = this;
            if (component is Transform && Components.Count > 0)
                Components[0] = component;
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
            if (found == null && IsPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                found = AddComponent(type);
            return found;
        }

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants().Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.Components).OfType<T>().ToArray();

        public static GameObject FindGameObjectWithTag(string tag) =>
            EngineLoop.GameObjects.FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        internal IEnumerable<GameObject> SelfAndDescendants() =>
            new[] { this }.Concat(transform.Children.SelectMany(child => child.gameObject.SelfAndDescendants()));

        /// <summary>
        /// Null serialized Component and GameObject fields of a placeholder's component get a blank child of that type.
        /// </summary>
        private void FillPlaceholderFields(Component component)
        {
            for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.GetValue(component) != null)
                        continue;
                    if (field.FieldType != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(field.FieldType) || field.FieldType.IsAbstract))
                        continue;
                    var child = new GameObject(field.Name) { IsPlaceholder = true };
                    child.transform.SetParent(transform, false);
                    field.SetValue(component, field.FieldType == typeof(GameObject) ? child : child.GetComponent(field.FieldType));
                }
            }
        }

        internal GameObject Clone(Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneHierarchy(map);
            foreach (var pair in map)
                if (pair.Key is Component source && !(source is Transform))
                    CopyFields(source, pair.Value, map);
            clone.name = name + "(Clone)";
            clone.transform.SetParent(parent, worldPositionStays);
            clone.RefreshActivation();
            return clone;
        }

        private GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name) { layer = layer, tag = tag, IsPlaceholder = IsPlaceholder, _activeSelf = false };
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
