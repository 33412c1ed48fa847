// Stand-in for UnityEngine.Transform: a parent/child hierarchy whose world position, rotation and scale follow the parents.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Transform, this one does not implement IEnumerable, so iterating a transform
    /// for its children does not compile; use childCount and GetChild.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => _parent;

        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point)
        {
            var inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var inParent = _parent == null ? point : _parent.InverseTransformPoint(point);
            var local = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (_parent == newParent)
                return;
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            var wasActive = gameObject.activeInHierarchy;

            _parent?.Children.Remove(this);
            _parent = newParent;
            _parent?.Children.Add(this);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            if (wasActive != gameObject.activeInHierarchy)
                gameObject.RefreshActivation();
        }

        /// <summary>
        /// A root transform keeps its place here, since only a parent's Children list is reordered;
        /// Unity also reorders root objects within the scene.
        /// </summary>
        public void SetAsLastSibling()
        {
            _parent?.Children.Remove(this);
            _parent?.Children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            _parent?.Children.Remove(this);
            _parent?.Children.Insert(0, this);
        }

        /// <summary>Takes the replaced transform's place: its parent, sibling index, children and local values.</summary>
        internal Transform TakeOver(Transform old)
        {
            CopyLocal(old);
            _parent = old._parent;
            if (_parent != null)
                _parent.Children[_parent.Children.IndexOf(old)] = this;
            Children.AddRange(old.Children);
            foreach (var child in Children)
                child._parent = this;
            return this;
        }

        internal void CopyLocal(Transform source)
        {
            localPosition = source.localPosition;
            localRotation = source.localRotation;
            localScale = source.localScale;
        }
    }
}
