/*
 * A state machine module for a modular structure. Its states are created through the injector,
 * bound to the structure and keyed by state id. The current id is published as a reactive
 * property, and every tick is forwarded to the current state.
 */
using System.Collections.Generic;
using Game.ModularStructureStates;
using UniRx;
using Zenject;

namespace Game
{
    public class StatesModule : StructureModuleBase, IStructureTickReceiver
    {
        public IReadOnlyReactiveProperty<ModularStructureStateId> StateProperty => _stateProperty;

        private readonly Dictionary<ModularStructureStateId, IModularStructureState> _states = new Dictionary<ModularStructureStateId, IModularStructureState>();
        private readonly ReactiveProperty<ModularStructureStateId> _stateProperty;
        private readonly ModularStructure _structure;
        private readonly IInstantiator _instantiator;

        public StatesModule(IInstantiator instantiator, ModularStructure structure) : base(structure)
        {
            _instantiator = instantiator;
            _structure = structure;
            // The property starts at the enum's default value. Update, and any ChangeState call
            // that passes its checks, index _states by the current id, so a state has to be stored
            // under that default id.
            _stateProperty = new ReactiveProperty<ModularStructureStateId>();
            _stateProperty.AddTo(LifecycleObject);
        }

        public void AddState<T>(ModularStructureStateId stateId) where T : IModularStructureState
        {
            // The injector supplies constructor dependencies, for example the ICommandStorage that
            // TransportationUnitMainState needs.
            T state = _instantiator.Instantiate<T>();
            state.AssignStructure(_structure);
            _states[stateId] = state;
        }

        public override void Dispose()
        {
            foreach (var state in _states.Values)
                state.Dispose();
            _states.Clear();
            base.Dispose();
        }

        public void ChangeState(ModularStructureStateId stateKey)
        {
            // Unknown ids and the current id are ignored. Otherwise the old state exits, the
            // property changes and notifies its subscribers, and then the new state enters.
            if (_states.TryGetValue(stateKey, out _))
            {
                if (stateKey == _stateProperty.Value)
                {
                    return;
                }

                _states[_stateProperty.Value].Exit();
                _stateProperty.Value = stateKey;
                _states[stateKey].Enter();
            }
        }

        public void Update(float dt) => _states[_stateProperty.Value].Update(dt);
    }
}
