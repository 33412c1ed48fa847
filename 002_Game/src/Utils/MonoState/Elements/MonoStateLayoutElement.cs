/*
 * Pairs a LayoutElement with stored ignoreLayout, minHeight and minWidth values.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateLayoutElement : MonoStateElement<LayoutElement, MonoStateLayoutElementInfo> { }
    
    [System.Serializable]
    public class MonoStateLayoutElementInfo : MonoStateInfo<LayoutElement> {
        [SerializeField]
        private bool ignoreLayout;
        
        [SerializeField]
        private float minHeight;
        
        [SerializeField]
        private float minWidth;

        /// <summary>
        /// Only these three properties are written. The preferred and flexible sizes keep whatever
        /// they already had, so a state cannot change them.
        /// </summary>
        public override void Apply(LayoutElement target) {
            target.ignoreLayout = ignoreLayout;
            target.minHeight = minHeight;
            target.minWidth = minWidth;
        }

        public override void Take(LayoutElement target) {
            ignoreLayout = target.ignoreLayout;
            minHeight = target.minHeight;
            minWidth = target.minWidth;
        }
    }
}
