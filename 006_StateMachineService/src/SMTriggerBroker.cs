using System;

namespace StateMachineService
{
    /// <summary>
    /// Carries triggers from a machine's states to that machine; each machine has its own broker.
    /// </summary>
    public class SMTriggerBroker
    {
        public event Action<SMTrigger> TriggerFired;

        public void TriggerFire(SMTrigger trigger)
        {
            TriggerFired?.Invoke(trigger);
        }
    }
}
