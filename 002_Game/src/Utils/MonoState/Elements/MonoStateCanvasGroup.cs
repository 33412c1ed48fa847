/*
 * Pairs a CanvasGroup with state info holding its alpha, interactable, blocksRaycasts and
 * ignoreParentGroups values.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateCanvasGroup : MonoStateElement<CanvasGroup, MonoStateCanvasGroupInfo> { }
    
    [System.Serializable]
    public class MonoStateCanvasGroupInfo : MonoStateInfo<CanvasGroup> {
        [SerializeField]
        private float alpha;
        
        [SerializeField]
        private bool interactable;

        [SerializeField]
        private bool blocksRaycasts;

        [SerializeField]
        private bool ignoreParentGroups;

        /// <summary>
        /// All four fields are written on every Apply, so a state that was captured, or left at its
        /// defaults, overwrites every one of them. For example, a zero alpha hides the group.
        /// </summary>
        public override void Apply(CanvasGroup target) {
            target.alpha = alpha;
            target.interactable = interactable;
            target.blocksRaycasts = blocksRaycasts;
            target.ignoreParentGroups = ignoreParentGroups;
        }

        public override void Take(CanvasGroup target) {
            alpha = target.alpha;
            interactable = target.interactable;
            blocksRaycasts = target.blocksRaycasts;
            ignoreParentGroups = target.ignoreParentGroups;
        }
    }
}
