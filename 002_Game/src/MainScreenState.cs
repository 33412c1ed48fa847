/*
 * Runs the main menu. On entering, it starts the main-screen interactor. When that interactor
 * reports a new game, it resets progress through InitNewProgressCommand and covers the screen with
 * the fader. Once the fade finishes, it fires the state machine trigger
 * "gameplay_entity_loop_trigger".
 */
using CommandService;
using StateMachineService;
using Game.SaveLoadModule;
using Game.UI.UIFader;
using UIService;
using UniRx;

namespace Game
{

    public class MainScreenState :
        State
    {
        private readonly ICommandStorage _commandStorage;
        private readonly IUIService _uiService;


        public MainScreenState(ICommandStorage commandStorage, IUIService uiService)
        {
            _commandStorage = commandStorage;
            _uiService = uiService;
        }
        

        public override void Enter(params object[] args)
        {
            var mainScreenInteractor = AddInteractor<UIMainScreenInteractor>();
            mainScreenInteractor.NewGameCommand
                .Subscribe(unit =>
                {
                    _commandStorage.Get<InitNewProgressCommand>().InitProgress();
                    
                    var fader = _uiService.Show<UIFaderWindow>();
                    // The trigger fires only in the fade callback, so the state change waits until
                    // the screen is covered.
                    fader.Fade(() =>
                    {
                        SMTriggerBroker.TriggerFire(new SMTrigger("gameplay_entity_loop_trigger"));
                    });
                })
                .AddTo(CompositeDisposable);
            
            mainScreenInteractor.Init();
        }


        public override void Exit()
        {
        }
    }

}
