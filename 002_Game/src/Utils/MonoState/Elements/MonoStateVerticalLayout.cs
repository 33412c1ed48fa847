/*
 * Pairs a VerticalLayoutGroup with stored spacing and four integer padding values.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateVerticalLayout : MonoStateElement<VerticalLayoutGroup, MonoStateVerticalLayoutInfo> { }
    
    [System.Serializable]
    public class MonoStateVerticalLayoutInfo : MonoStateInfo<VerticalLayoutGroup> {
        [SerializeField]
        private float spacing;
        
        [SerializeField]
        private int paddingLeft;
        
        [SerializeField]
        private int paddingRight;
        
        [SerializeField]
        private int paddingTop;
        
        [SerializeField]
        private int paddingBottom;
        
        public override void Apply(VerticalLayoutGroup target) {
            target.spacing = spacing;
            // A new RectOffset is built on every Apply. Its constructor takes left, right, top,
            // bottom in that order, which differs from the order of the fields above.
            target.padding = new RectOffset(paddingLeft, paddingRight, paddingTop, paddingBottom);
        }

        /// <summary>
        /// Take reads each side separately, so the info keeps plain integers and never holds the
        /// layout's own RectOffset instance.
        /// </summary>
        public override void Take(VerticalLayoutGroup target) {
            spacing = target.spacing;
            paddingLeft = target.padding.left;
            paddingRight = target.padding.right;
            paddingTop = target.padding.top;
            paddingBottom = target.padding.bottom;
        }
    }
}
