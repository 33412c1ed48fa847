/*
 * Sets up a two-state machine for building construction. The states are a build-selection state
 * tagged "build_is_selected" and an empty-selection state tagged "build_is_not_selected". The
 * machine is built around one trigger broker and starts in the empty state.
 */
using Zenject;

namespace Game
{
    public class BuildingConstructionInteractor : InteractorService.Interactor
    {
        private readonly IInstantiator _instantiator;

        public const string SelectedBuildingTriggerKey = "build_is_selected";
        public const string BuildingIsEmptyTriggerKey = "build_is_not_selected";
        
        // current SM
        private StateMachineService.IStateMachine _stateMachine;

        public BuildingConstructionInteractor(IInstantiator instantiator)
        {
            _instantiator = instantiator;
        }

        public override void Init()
        {
            var triggerBroker = _instantiator.Instantiate<StateMachineService.SMTriggerBroker>();
            
            // The broker created above is passed to Instantiate as an extra argument, so the
            // machine is built around that instance while Zenject supplies its other dependencies.
            _stateMachine = _instantiator.Instantiate<StateMachineService.StateMachine>(new StateMachineService.SMTriggerBroker[]{triggerBroker});
            _stateMachine.Add<StateMachineService.IState>(_instantiator.Instantiate<BuildingModeBuildSelectionState>().AddTrigger(new StateMachineService.SMTrigger(SelectedBuildingTriggerKey)));
            _stateMachine.Add<StateMachineService.IState>(_instantiator.Instantiate<EmptySelectedBuildingState>().AddTrigger(new StateMachineService.SMTrigger(BuildingIsEmptyTriggerKey)));

            // Starting in the empty state means no building counts as selected until the selection
            // entity reports an id.
            _stateMachine.Change<EmptySelectedBuildingState>();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
