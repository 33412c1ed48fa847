/*
 * Pairs a RectTransform with a stored sizeDelta. Apply sets it and Take reads it back. The result
 * depends on the anchors, so with stretched anchors it is a difference from the parent's size, not
 * an absolute size.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateRectSize : MonoStateElement<RectTransform, MonoStateRectSizeInfo> { }
    
    [System.Serializable]
    public class MonoStateRectSizeInfo : MonoStateInfo<RectTransform> {
        [SerializeField]
        private Vector2 sizeDelta;

        public Vector2 SizeDelta {
            get => sizeDelta;
            set => sizeDelta = value;
        }
        
        public override void Apply(RectTransform target) {
            target.sizeDelta = sizeDelta;
        }

        public override void Take(RectTransform target) {
            sizeDelta = target.sizeDelta;
        }
    }
}
