/*
 * Startup step that sets the language to English, builds a state machine with load, game loop and
 * exit states, and enters the load state. The game loop state is reached through the
 * "main_trigger" trigger and the exit state through "exit_trigger".
 */
using System.Collections.Generic;
using CommandService;
using Cysharp.Threading.Tasks;
using LocalizationService;
using StateMachineService;
using Zenject;

namespace Game
{
    public class LaunchCommand : Command
    {
        public const string ExitTrigger = "exit_trigger";
        public const string StartTrigger = "main_trigger";
        
        public override string Id => "LaunchCommand";
        
        private readonly ILocalization _localization;
        private readonly IInstantiator _instantiator;
        
        private IStateMachine _stateMachine;

        public LaunchCommand(ILocalization localization, IInstantiator instantiator)
        {
            _localization = localization;
            _instantiator = instantiator;
        }
        
        protected override void DoSync()
        {
            _localization.SetLanguage(Language.English);
            
            var smTriggerBroker = _instantiator.Instantiate<SMTriggerBroker>();
            // The trigger broker is passed as an extra argument to Zenject's Instantiate, which
            // supplies it to the state machine's constructor.
            _stateMachine = _instantiator.Instantiate<StateMachine>(new List<object> { smTriggerBroker });
            _stateMachine.Add(_instantiator.Instantiate<LoadState>());
            _stateMachine.Add(_instantiator.Instantiate<GameLoopState>().AddTrigger(new SMTrigger(StartTrigger)));
            _stateMachine.Add(_instantiator.Instantiate<ExitApplicationState>().AddTrigger(new SMTrigger(ExitTrigger)));
            // Called after every Add, so all three states exist when the first state is entered.
            _stateMachine.Change<LoadState>();
        }
    }
}
