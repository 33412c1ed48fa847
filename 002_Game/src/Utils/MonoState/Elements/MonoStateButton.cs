/*
 * Pairs a Button with state info holding only its interactable flag. Apply writes the flag to the
 * button, and Take captures the button's current value into the info.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateButton : MonoStateElement<Button, MonoStateButtonInfo> { }
    
    [System.Serializable]
    public class MonoStateButtonInfo : MonoStateInfo<Button> {
        [SerializeField]
        private bool interactable;

        public override void Apply(Button target) {
            target.interactable = interactable;
        }

        public override void Take(Button target) {
            interactable = target.interactable;
        }
    }
}
