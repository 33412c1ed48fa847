/*
 * Pairs a RectTransform with edge insets stored as four positive-inward distances, like the
 * stretch fields in the inspector.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateRectOffset : MonoStateElement<RectTransform, MonoStateRectOffsetInfo> { }
    
    [System.Serializable]
    public class MonoStateRectOffsetInfo : MonoStateInfo<RectTransform> {
        [SerializeField]
        private float left;

        [SerializeField]
        private float right;

        [SerializeField]
        private float top;

        [SerializeField]
        private float bottom;

        public override void Apply(RectTransform target) {
            // Right and top are negated because offsetMax points outward. For example, left 10,
            // bottom 5, right 20 and top 15 give offsetMin (10,5) and offsetMax (-20,-15).
            target.offsetMin = new Vector2(left, bottom);
            target.offsetMax = new Vector2(-right, -top);
        }

        public override void Take(RectTransform target) {
            left = target.offsetMin.x;
            right = -target.offsetMax.x;
            top = -target.offsetMax.y;
            bottom = target.offsetMin.y;
        }
    }
}
