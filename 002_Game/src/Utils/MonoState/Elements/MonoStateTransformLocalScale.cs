/*
 * Pairs a Transform with a stored local scale. Apply writes it and Take captures it. The value is
 * relative to the parent's scale.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateTransformLocalScale : MonoStateElement<Transform, MonoStateTransformLocalScaleInfo> { }
    
    [System.Serializable]
    public class MonoStateTransformLocalScaleInfo : MonoStateInfo<Transform> {
        [SerializeField]
        private Vector3 scale;

        public Vector3 Scale {
            get => scale;
            set => scale = value;
        }

        public override void Apply(Transform target) {
            target.localScale = scale;
        }

        public override void Take(Transform target) {
            scale = target.localScale;
        }
    }
}
