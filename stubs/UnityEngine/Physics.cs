// Stand-in for Unity's physics: the box, primitive mesh and sphere colliders of active objects answer Physics.Raycast with the nearest hit. Also the
// animation and 2D physics types that UniRx's triggers name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The distance along the ray to the collider's shape.</summary>
        internal virtual bool Raycast(Ray ray, out float distance)
        {
            distance = 0;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Raycast(Ray ray, out float distance) => RaycastBox(transform, ray, center, size, out distance);

        /// <summary>The distance along the ray to the box, from a slab test in the collider's own space.</summary>
        internal static bool RaycastBox(Transform transform, Ray ray, Vector3 center, Vector3 size, out float distance)
        {
            var origin = transform.InverseTransformPoint(ray.origin);
            var direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            var min = center - size / 2f;
            var max = center + size / 2f;
            for (var axis = 0; axis < 3; axis++)
            {
                var o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                var d = axis == 0 ? direction.x : axis == 1 ? direction.y : direction.z;
                var low = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                var high = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < low || o > high)
                    {
                        distance = 0;
                        return false;
                    }
                    continue;
                }
                var t1 = (low - o) / d;
                var t2 = (high - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near >= 0 ? near : far;
            return near <= far && far >= 0;
        }
    }

    /// <summary>The mesh of a primitive quad (1 × 1) or plane (10 × 10), hit as that flat box.</summary>
    public class MeshCollider : Collider
    {
        internal Vector3 MeshSize;

        internal override bool Raycast(Ray ray, out float distance) => BoxCollider.RaycastBox(transform, ray, Vector3.zero, MeshSize, out distance);
    }

    /// <summary>The primitive sphere's collider, of radius 0.5 in its own space.</summary>
    public class SphereCollider : Collider
    {
        internal override bool Raycast(Ray ray, out float distance)
        {
            var origin = transform.InverseTransformPoint(ray.origin);
            var direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            var a = Vector3.Dot(direction, direction);
            var b = Vector3.Dot(origin, direction);
            var discriminant = b * b - a * (Vector3.Dot(origin, origin) - 0.25f);
            var root = discriminant < 0 ? 0f : (float)Math.Sqrt(discriminant);
            distance = (-b - root) / a >= 0 ? (-b - root) / a : (-b + root) / a;
            return discriminant >= 0 && distance >= 0;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public int colliderInstanceID => collider.GetInstanceID();
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var found = false;
            foreach (var collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || !collider.Raycast(ray, out var distance) || distance > maxDistance || (found && distance >= hitInfo.distance))
                    continue;
                hitInfo = new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = collider };
                found = true;
            }
            return found;
        }
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> _layers = new Dictionary<string, int>
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5
        };

        /// <summary>Unity's built-in layers keep their numbers; the project's own layers are numbered from 8 as first named.</summary>
        public static int NameToLayer(string layerName)
        {
            if (!_layers.TryGetValue(layerName, out var layer))
                _layers[layerName] = layer = 8 + _layers.Count - 5;
            return layer;
        }
    }

    public class Collider2D : Component
    {
    }

    public class Collision
    {
    }

    public class Collision2D
    {
    }

    public class Joint2D : Behaviour
    {
    }

    /// <summary>Holds the animation parameters that the game sets; nothing is animated.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => _bools[name] = value;

        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;
    }
}
