/*
 * Pairs a Transform with a stored local position. Apply sets localPosition and Take reads it, so
 * the value is relative to the parent and not a world position.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateTransformLocalPosition : MonoStateElement<Transform, MonoStateTransformLocalPositionInfo> { }
    
    [System.Serializable]
    public class MonoStateTransformLocalPositionInfo : MonoStateInfo<Transform> {
        [SerializeField]
        private Vector3 position;

        public Vector3 Position {
            get => position;
            set => position = value;
        }

        public override void Apply(Transform target) {
            target.localPosition = position;
        }

        public override void Take(Transform target) {
            position = target.localPosition;
        }
    }
}
