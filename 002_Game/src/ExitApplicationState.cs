/*
 * A state-machine state whose Enter and Exit both do nothing.
 */
using StateMachineService;

namespace Game
{
    public class ExitApplicationState : State
    {
        public override void Enter(params object[] args)
        {
        }

        public override void Exit()
        {
        }
    }
}
