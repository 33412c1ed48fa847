/*
 * On entry, awaits InitSessionDataCommand.Do and then fires the trigger that moves
 * GameplayEntity's state machine to GameplayLoopState. Enter is async void, so it returns before
 * the session data is ready.
 */
using StateMachineService;
using CommandService;

namespace Game
{
    public class GameplayInitState : State
    {
        private readonly ICommandStorage _commandStorage;

        private CreateAndRegisterEntityCommand _registerEntityCommand;
        
        public GameplayInitState(ICommandStorage commandStorage)
        {
            _commandStorage = commandStorage;
        }

        public override async void Enter(params object[] args)
        {
            await _commandStorage.Get<InitSessionDataCommand>().Do();

            SMTriggerBroker.TriggerFire(new SMTrigger(GameplayEntity.GameplayLoopStateTrigger));
        }

        public override void Exit()
        {
        }
    }
}
