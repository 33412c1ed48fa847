/*
 * Handles the state in which no building is chosen for construction. On entry it adds build-menu
 * and build-info interactors and watches the selection entity's structure id, firing the
 * selected-building trigger once a non-empty id appears. The interactors are removed on exit.
 */
using System;
using EntityService;
using StateMachineService;
using UniRx;
using Zenject;

namespace Game
{
    public class EmptySelectedBuildingState : State
    {
        public override void Enter(params object[] args)
        {
            _selectionEntity = _entityStorage.GetSingleByType<IConstructionSelectionEntity>();
            
            _selectionEntity.SelectedStructureIdProperty.Subscribe(x =>
            {
                // Null and empty ids both count as no selection and fire nothing.
                if(!string.IsNullOrEmpty(x))
                    SMTriggerBroker.TriggerFire(new SMTrigger(BuildingConstructionInteractor.SelectedBuildingTriggerKey));
            }).AddTo(CompositeDisposable);
            
            AddInteractor<BuildMenuInteractor>().Init();
            AddInteractor<BuildInfoInteractor>().Init();
        }

        /// <summary>
        /// Removes the two interactors added in Enter.
        /// </summary>
        public override void Exit()
        {
            RemoveInteractor<BuildMenuInteractor>();
            RemoveInteractor<BuildInfoInteractor>();
        }

        private readonly EntityStorage _entityStorage;

        private IConstructionSelectionEntity _selectionEntity;

        public EmptySelectedBuildingState(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }
    }
}
