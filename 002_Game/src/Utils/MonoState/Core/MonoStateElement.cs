/*
 * Drives one Unity object through a list of named states, each a MonoStateInfo that can apply
 * itself to the target or take values from it. Indexes passed in are clamped to 0..MaxState, and
 * names resolve to the first matching entry. AddState appends a copy of the last state under a new
 * name.
 */
using UnityEngine;

namespace Game.Utils.MonoState.Core
{
    public abstract class MonoStateElement<TTarget, TInfo> : MonoStateBase where TTarget : UnityEngine.Object where TInfo : MonoStateInfo<TTarget>
    {
        [SerializeField] private TTarget target;
        [SerializeField] private TInfo[] states;

        public TTarget Target
        {
            get => target;
            set => target = value;
        }

        public override int State
        {
            get => base.State;
            set
            {
                // Clamps before indexing, so a value of 7 with three states selects index 2; the
                // info is applied before the base state is stored.
                int newState = Mathf.Clamp(value, 0, MaxState);
                TInfo info = states[newState];
                info.Apply(target);

                base.State = newState;
            }
        }
        
        /// <summary>
        /// With no states, the name falls back to an empty string and MaxState falls back to 0.
        /// </summary>
        public override string StateName => states.Length != 0 ? states[State].Name : string.Empty;

        public override int MaxState => states.Length != 0 ? states.Length - 1 : 0;

        public override int GetStateIndex(string stateName)
        {
            for (var i = 0; i < states.Length; i++)
            {
                if (states[i].Name == stateName)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Unknown names resolve to -1 in GetStateIndex and are ignored.
        /// </summary>
        public override void ApplyStateToTarget(string stateName)
        {
            if (target != null)
            {
                ApplyStateToTarget(stateName, target);
            }
        }

        public override void ApplyStateToTarget(int index)
        {
            if (target != null)
            {
                states[Mathf.Clamp(index, 0, MaxState)].Apply(target);
            }
        }

        public void ApplyStateToTarget(string stateName, TTarget target)
        {
            var index = GetStateIndex(stateName);
            if (index >= 0)
                states[index].Apply(target);
        }


        /// <summary>
        /// Calls Take on the clamped state's info with the target; State itself does not change.
        /// </summary>
        public override void TakeTargetToState(int index)
        {
            if (target != null)
            {
                states[Mathf.Clamp(index, 0, MaxState)].Take(target);
            }
        }

        public bool HasState(string stateName)
        {
            foreach (var info in states)
            {
                if (info.Name.Equals(stateName))
                    return true;
            }

            return false;
        }

        public void AddState(string stateName)
        {
            if (HasState(stateName))
                return;

            var oldStates = states;
            // The new state starts as a JSON round-trip copy of the last one and then gets the new
            // name; a name that already exists is not added again.
            var lastInfo = oldStates[^1];
            states = new TInfo[oldStates.Length + 1];
            for (var i = 0; i < oldStates.Length; i++)
            {
                states[i] = oldStates[i];
            }

            states[^1] = MonoStateInfo<TInfo>.GetCopy(lastInfo);
            states[^1].Name = stateName;
        }

        /// <summary>
        /// Editor validation hook that fills an empty Target with a component from the same
        /// GameObject.
        /// </summary>
        private void OnValidate()
        {
            if (Target == null)
                Target = GetComponent<TTarget>();
        }
    }
}
