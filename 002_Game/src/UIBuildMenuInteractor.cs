using StateMachineService;
using UniRx;
using Zenject;

namespace Game
{
    /// <summary>
    /// The HUD build menu: the category tabs, and the building grid that the menu state machine
    /// opens and closes as GameplayEntity turns build mode on and off.
    /// </summary>
    public class UIBuildMenuInteractor : InteractorService.Interactor
    {
        private readonly IInstantiator _instantiator;
        private readonly EntityService.EntityStorage _entityStorage;

        private IStateMachine _stateMachine;

        public UIBuildMenuInteractor(IInstantiator instantiator, EntityService.EntityStorage entityStorage)
        {
            _instantiator = instantiator;
            _entityStorage = entityStorage;
        }

        public override void Init()
        {
            base.Init();

            var gameplayEntity = _entityStorage.GetSingleByType<GameplayEntity>();

            var broker = _instantiator.Instantiate<SMTriggerBroker>();
            _stateMachine = _instantiator.Instantiate<StateMachine>(new object[] { broker });
            _stateMachine.Add(_instantiator.Instantiate<UIBuildingsSelectMenuCloseState>());
            _stateMachine.Add(_instantiator.Instantiate<UIBuildingsSelectMenuOpenState>());

            // The machine is ready before the tabs, whose first index change may already switch it.
            _stateMachine.Change<UIBuildingsSelectMenuCloseState>();

            gameplayEntity.SetBuildModeOnCommand
                .Subscribe(_ => _stateMachine.Change<UIBuildingsSelectMenuOpenState>())
                .AddTo(CompositeDisposable);
            gameplayEntity.SetBuildModeOffCommand
                .Subscribe(_ => _stateMachine.Change<UIBuildingsSelectMenuCloseState>())
                .AddTo(CompositeDisposable);

            AddInteractor<UIBuildTabMenuInteractor>().Init();
        }

        /// <summary>
        /// The machine is cleared after base.Dispose, so the tabs are gone before the states.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _stateMachine.Clear();
        }
    }
}
