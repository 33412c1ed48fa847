using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    /// <summary>
    /// Pairs a MonoStateGroup with a stored integer state, so one state can drive a nested group.
    /// Apply assigns the group's State, and Take copies it back.
    /// </summary>
    public class MonoStateGroupController : MonoStateElement<MonoStateGroup, MonoStateGroupInfo> { }
    
    [System.Serializable]
    public class MonoStateGroupInfo : MonoStateInfo<MonoStateGroup> {
        [SerializeField]
        private int state;

        public override void Apply(MonoStateGroup target) {
            target.State = state;
        }

        public override void Take(MonoStateGroup target) {
            state = target.State;
        }
    }
}
