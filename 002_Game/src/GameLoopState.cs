/*
 * Top-level game loop state. On entry it destroys the loader window's parent object if a
 * UILoaderWindow-tagged object exists. It then builds a nested state machine holding
 * MainScreenState and GameplayEntityLoopState, and starts that machine on MainScreenState. Exit
 * does nothing, so the nested machine and its states are left as they are.
 */
using Zenject;
using StateMachineService;
using UnityEngine;

namespace Game
{
    public class GameLoopState : State
    {
        public const string GameplayEntityLoopTrigger = "gameplay_entity_loop_trigger";
        public const string MainScreenStateTrigger = "main_screen_trigger";

        private readonly IInstantiator _instantiator;

        private IStateMachine _stateMachine;

        public GameLoopState(IInstantiator instantiator)
        {
            _instantiator = instantiator;
        }

        public override void Enter(params object[] args)
        {
            var loaderWindow = GameObject.FindGameObjectWithTag("UILoaderWindow");
            if (loaderWindow != null)
            {
                // The parent is destroyed rather than the tagged object, which removes the tagged
                // object together with everything else under that parent.
                var go = loaderWindow.transform.parent.gameObject;
                Object.Destroy(go);
            }

            var broker = _instantiator.Instantiate<SMTriggerBroker>();
            _stateMachine = _instantiator.Instantiate<StateMachine>(new object[] { broker });

            _stateMachine.Add(_instantiator.Instantiate<MainScreenState>());
            var gameplayEntityState = _instantiator.Instantiate<GameplayEntityLoopState>();
            // The trigger string matches GameplayEntityLoopState.GameplayEntityLoopTrigger, and
            // firing it is how the nested machine later moves from the main screen into the
            // gameplay session.
            _stateMachine.Add(gameplayEntityState.AddTrigger(new SMTrigger(GameplayEntityLoopTrigger)));

            _stateMachine.Change<MainScreenState>();
        }

        public override void Exit()
        {
        }
    }
}
