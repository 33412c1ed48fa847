/*
 * Pairs a HorizontalLayoutGroup with a stored spacing value. Apply sets only the spacing and
 * leaves padding, alignment and child controls as they are. Take captures the current spacing.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateHorizontalLayout : MonoStateElement<HorizontalLayoutGroup, MonoStateHorizontalLayoutInfo> { }
    
    [System.Serializable]
    public class MonoStateHorizontalLayoutInfo : MonoStateInfo<HorizontalLayoutGroup> {
        [SerializeField]
        private float spacing;

        public float Spacing {
            get => spacing;
            set => spacing = value;
        }
        
        public override void Apply(HorizontalLayoutGroup target) {
            target.spacing = spacing;
        }

        public override void Take(HorizontalLayoutGroup target) {
            spacing = target.spacing;
        }
    }
}
