/*
 * Pairs a RectTransform with a stored anchoredPosition. Apply moves the pivot relative to the
 * current anchors without changing the anchors or the size. Take captures the current position.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateRectAnchoredPosition : MonoStateElement<RectTransform, MonoStateRectAnchoredPositionInfo> { }
    
    [System.Serializable]
    public class MonoStateRectAnchoredPositionInfo : MonoStateInfo<RectTransform> {
        [SerializeField]
        private Vector2 anchoredPosition;

        public Vector2 AnchoredPosition {
            get => anchoredPosition;
            set => anchoredPosition = value;
        }
        
        public override void Apply(RectTransform target) {
            target.anchoredPosition = anchoredPosition;
        }

        public override void Take(RectTransform target) {
            anchoredPosition = target.anchoredPosition;
        }
    }
}
