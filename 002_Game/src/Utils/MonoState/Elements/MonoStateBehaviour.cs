/*
 * Pairs a Behaviour with state info that stores only its enabled flag. Apply writes the flag onto
 * the target, and Take copies the target's flag back.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateBehaviour : MonoStateElement<Behaviour, MonoStateBehaviourInfo> { }
    
    [System.Serializable]
    public class MonoStateBehaviourInfo : MonoStateInfo<Behaviour> {
        [SerializeField]
        private bool enabled;

        public override void Apply(Behaviour target) {
            target.enabled = enabled;
        }

        public override void Take(Behaviour target) {
            enabled = target.enabled;
        }
    }
}
