/*
 * Abstract component that holds a serialized integer state. Setting State raises StateChanged with
 * the new value, but only when the value differs from the old one. Subclasses supply the
 * name-to-index mapping and the methods that apply a state to their targets or capture it from
 * them.
 */
using System;
using UnityEngine;

namespace Game.Utils.MonoState.Core {
    public abstract class MonoStateBase : MonoBehaviour {
        [SerializeField]
        private int state;
        
        public abstract string StateName { get; }
        
        public abstract int MaxState { get; }
        
        public virtual int State {
            get => state;
            set {
                int previousState = state;
                state = value;

                // Assigning the current value again is silent, so listeners see only real
                // transitions.
                if (previousState != state) {
                    StateChanged?.Invoke(state);
                }
            }
        }

        public event Action<int> StateChanged;
        public abstract int GetStateIndex(string stateName);

        public abstract void ApplyStateToTarget(string stateName);
        public abstract void ApplyStateToTarget(int index);
        public abstract void TakeTargetToState(int index);
    }
}
