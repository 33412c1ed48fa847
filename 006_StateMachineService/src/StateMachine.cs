using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace StateMachineService
{
    /// <summary>
    /// Switches between its states on Change or on a trigger fired through its broker, and updates
    /// the current state every frame.
    /// </summary>
    public class StateMachine : IStateMachine, ITickable
    {
        private readonly TickableManager _tickableManager;
        private readonly SMTriggerBroker _smTriggerBroker;
        private readonly List<IState> _states = new List<IState>();

        protected IState Current { get; private set; }

        /// <summary>
        /// The instantiator is taken for subclasses' constructors to pass on. Without a broker (as
        /// the scene binds the machine) it has its own.
        /// </summary>
        public StateMachine(IInstantiator instantiator, TickableManager tickableManager, SMTriggerBroker smTriggerBroker = null)
        {
            _tickableManager = tickableManager;
            _smTriggerBroker = smTriggerBroker ?? new SMTriggerBroker();
            _smTriggerBroker.TriggerFired += OnTriggerFired;
            _tickableManager.Add(this);
        }

        public void Add<T>(T state) where T : IState
        {
            state.SetTriggerBroker(_smTriggerBroker);
            _states.Add(state);
        }

        /// <summary>
        /// Exits the current state and enters the first added state of type T at once. The new
        /// state is current before its Enter runs, so a trigger fired from Enter changes again
        /// from it.
        /// </summary>
        public void Change<T>() where T : IState
        {
            ChangeTo(_states.OfType<T>().First());
        }

        /// <summary>
        /// Exits the current state, disposes every state, and stops the updates and the triggers.
        /// </summary>
        public void Clear()
        {
            Current?.Exit();
            foreach (var state in _states)
            {
                state.Dispose();
            }
            _states.Clear();
            Current = null;
            _smTriggerBroker.TriggerFired -= OnTriggerFired;
            _tickableManager.Remove(this);
        }

        public void Tick()
        {
            Current?.Update();
        }

        /// <summary>
        /// A key that no state was added with is ignored.
        /// </summary>
        private void OnTriggerFired(SMTrigger trigger)
        {
            var state = _states.FirstOrDefault(item => item.Trigger != null && item.Trigger.Key == trigger.Key);
            if (state != null)
            {
                ChangeTo(state);
            }
        }

        /// <summary>
        /// The state left has its subscriptions ended and its interactors disposed once the next
        /// state has entered, so that Enter still sees them; a state changed to again is released
        /// before its new Enter. Either way it stays ready for its next Enter.
        /// </summary>
        private void ChangeTo(IState state)
        {
            var left = Current;
            left?.Exit();
            if (left == state)
                left.Dispose();
            Current = state;
            state.Enter();
            if (left != Current)
                left?.Dispose();
        }
    }
}
