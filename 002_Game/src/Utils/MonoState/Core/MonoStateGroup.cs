/*
 * Passes state changes on to a list of child MonoStateBase elements and skips null slots, so
 * several targets switch state together.
 */
using System.Linq;
using UnityEngine;

namespace Game.Utils.MonoState.Core
{
    public class MonoStateGroup : MonoStateBase
    {
        [SerializeField] private MonoStateBase[] elements;

        public override string StateName
        {
            get
            {
                // Reports the name of the first non-null element, or an empty string when there is
                // none.
                var stateName = string.Empty;

                if (elements.Length == 0)
                    return stateName;

                foreach (var element in elements)
                {
                    if (element == null)
                        continue;
                    
                    stateName = element.StateName;
                    break;
                }
                
                return stateName;
            }
        }

        /// <summary>
        /// Largest MaxState among the non-null elements; the prepended 0 keeps Max from failing on
        /// an empty sequence.
        /// </summary>
        public override int MaxState => elements.Where(monoStateBase => monoStateBase != null)
            .Select(monoStateBase => monoStateBase.MaxState)
            .Prepend(0)
            .Max();

        public override int State
        {
            get => base.State;
            set
            {
                // Each child clamps again to its own range: with children of MaxState 2 and 4,
                // setting 3 leaves them at 2 and 3, while the group stores 3.
                var newState = Mathf.Clamp(value, 0, MaxState);
                
                foreach (var element in elements)
                {
                    if (element != null) element.State = newState;
                }

                base.State = newState;
            }
        }

        public override void ApplyStateToTarget(int index)
        {
            foreach (var element in elements)
            {
                if (element != null)
                {
                    element.ApplyStateToTarget(index);
                }
            }
        }

        public override void ApplyStateToTarget(string stateName)
        {
            foreach (var element in elements)
            {
                if (element != null)
                {
                    element.ApplyStateToTarget(stateName);
                }
            }
        }

        public override void TakeTargetToState(int index)
        {
            foreach (var element in elements)
            {
                if (element != null)
                {
                    element.TakeTargetToState(index);
                }
            }
        }

        /// <summary>
        /// The group has no names of its own and always returns -1; name lookups happen inside each
        /// child through ApplyStateToTarget(string).
        /// </summary>
        public override int GetStateIndex(string stateName)
        {
            return -1;
        }
    }
}
