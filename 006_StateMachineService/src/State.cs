using InteractorService;

namespace StateMachineService
{
    /// <summary>
    /// A machine state that owns interactors and subscriptions like any Interactor. The machine
    /// releases them when it leaves the state; a state may also call Clear for that.
    /// </summary>
    public abstract class State : Interactor, IState
    {
        private SMTrigger _trigger;

        protected SMTriggerBroker SMTriggerBroker { get; private set; }

        SMTrigger IState.Trigger => _trigger;

        void IState.SetTriggerBroker(SMTriggerBroker broker)
        {
            SMTriggerBroker = broker;
        }

        public abstract void Enter(params object[] args);

        public abstract void Exit();

        public virtual void Update()
        {
        }

        public IState AddTrigger(SMTrigger trigger)
        {
            _trigger = trigger;
            return this;
        }

        /// <summary>
        /// Ends the subscriptions and disposes the interactors, leaving the state ready for its
        /// next Enter: Interactor's Dispose only clears, it does not close the composite.
        /// </summary>
        protected void Clear()
        {
            Dispose();
        }
    }
}
