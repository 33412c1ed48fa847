/*
 * On entry, fetches SaveProgressCommand and saves progress. GameplayEntity.Dispose switches to
 * this state before clearing its machine, so progress is written when the gameplay entity is torn
 * down. Exit does nothing.
 */
using StateMachineService;
using CommandService;
using Game.SaveLoadModule;

namespace Game
{
    public class GameplayClearState : State
    {
        private readonly ICommandStorage _commandStorage;
        public GameplayClearState(ICommandStorage commandStorage)
        {
            _commandStorage = commandStorage;
        }

        public override void Enter(params object[] args)
        {
            var saveProgressCommand = _commandStorage.Get<SaveProgressCommand>();
            saveProgressCommand.SaveProgress();
        }

        public override void Exit()
        {
        }
    }
}
