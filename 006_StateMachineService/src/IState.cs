using System;

namespace StateMachineService
{
    public interface IState : IDisposable
    {
        /// <summary>
        /// The key that switches the machine to this state; null if only Change reaches it.
        /// </summary>
        SMTrigger Trigger { get; }

        void SetTriggerBroker(SMTriggerBroker broker);
        void Enter(params object[] args);
        void Exit();
        void Update();
    }
}
