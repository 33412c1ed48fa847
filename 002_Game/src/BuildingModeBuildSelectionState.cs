/*
 * Build-selection state: on enter it adds the single-click and drag projection interactors and
 * watches the selected structure id. A real selection shows the help interactor, and an empty or
 * "undefined" id removes it and may restore the build-mode category. Exit removes both projection
 * interactors.
 */
using EntityService;
using InteractorService;
using StateMachineService;
using System;
using UIService;
using UniRx;

namespace Game
{
    public class BuildingModeBuildSelectionState : State
    {
#region Fields

        private readonly EntityStorage _entityStorage;
        private IConstructionSelectionEntity _selectionEntity;

#endregion

#region Constructor

        public BuildingModeBuildSelectionState(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }

#endregion

#region API

        public override void Enter(params object[] args)
        {
            _selectionEntity = _entityStorage.GetSingleByType<IConstructionSelectionEntity>();

            _selectionEntity.SelectedStructureIdProperty.Subscribe(x =>
            {
                // An empty id and "undefined" both remove the help, but only an empty id fires the
                // building-is-empty trigger.
                if (string.IsNullOrEmpty(x) || x == "undefined")
                {
                    if (string.IsNullOrEmpty(x))
                    {
                        SMTriggerBroker.TriggerFire(new SMTrigger(BuildingConstructionInteractor.BuildingIsEmptyTriggerKey));
                    }

                    RemoveInteractor<BuildingModeHelpInteractor>();

                    var gameplayEntity = _entityStorage.GetSingleByType<GameplayEntity>();

                    var needReopenBuildMode = gameplayEntity.Stats.Get("need_reopen_build_mode", false).Value;

                    // When DropSelection asked for a reopen, the cached category index is copied
                    // back into the current index and the request is cleared; a negative cache
                    // leaves the request pending.
                    if (needReopenBuildMode)
                    {
                        var index = gameplayEntity.Stats.Get("gameplay_build_mode_category_index_cash", -1).Value;

                        if (index >= 0)
                        {
                            gameplayEntity.Stats.Set("gameplay_build_mode_category_index", index);
                            gameplayEntity.Stats.Set("need_reopen_build_mode", false);
                        }
                    }

                    return;
                }

                AddInteractor<BuildingModeHelpInteractor>().Init();
            }).AddTo(CompositeDisposable);

            AddInteractor<BuildingProjectionInteractor>().Init();
            AddInteractor<BuildingDragProjectionInteractor>().Init();
        }

        public override void Exit()
        {
            RemoveInteractor<BuildingProjectionInteractor>();
            RemoveInteractor<BuildingDragProjectionInteractor>();
        }

#endregion
    }
}
