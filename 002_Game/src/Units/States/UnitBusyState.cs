/*
 * Unit state for working at a structure or building one. The entry animation and facing depend on
 * the unit's ActionType, and a unit with no ActionType is treated as Work. While the state lasts
 * it sets IsBusy and shows the progress bar. Exit undoes all of this.
 */
using Game.TimeManagement;
using StateMachineService;
using UnityEngine;
using static UnityEngine.UI.Image;

namespace Game.Units.States
{
    public class UnitBusyState : State
    {
        private readonly UnityTime _unityTime;
        private readonly UnitEntity _entity;
        private readonly EntityService.EntityStorage _entityStorage;
        private float _currentWorkTime;
        private float _workTime;

        public UnitBusyState(EntityService.EntityStorage entityStorage,
            UnityTime unityTime,
            UnitEntity entity)
        {
            _entityStorage = entityStorage;
            _unityTime = unityTime;
            _entity = entity;
        }

        public override void Enter(params object[] args)
        {
            var unitView = _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value;
            // If no action type is stored, the default of Work applies, so the work branch runs.
            var action = _entity.Stats.Get<Systems.UnitActionType>(UnitEntity.ActionType, Systems.UnitActionType.Work).Value;

            switch (action)
            {
                case Systems.UnitActionType.Work:
                    unitView.PlayAnimation("work", true);
                    var structureEntity = _entityStorage
                        .GetSingleByType<Systems.UrgentWorkEntity>().GetStructureByUnit(_entity);

                    // The view takes the module's WorkRotation only if the unit's structure is
                    // modular and has a Busy module. Otherwise the unit keeps the rotation it
                    // arrived with.
                    if (structureEntity is ModularStructure modularStructure &&
                        modularStructure.TryGetModule(StructureModuleType.Busy ,out BusyModule busyModule))
                    {
                        unitView.transform.rotation = busyModule.WorkRotation;
                    }
                    break;
                default:
                    unitView.PlayAnimation("build", true);
                    break;
            }

            // Any value other than Work plays the build animation instead.
            _entity.Stats.Set(UnitEntity.IsBusy, true);
            unitView.ActivateProgressBar(true);
        }

        public override void Exit()
        {
            _entity.Stats.Set(UnitEntity.IsBusy, false);
            var unitView = _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value;
            // Hiding the bar also resets its fill to 0, so the next busy period starts from an
            // empty bar.
            unitView.ActivateProgressBar(false);
            // Entry stores nothing about which animation it chose, so both flags are cleared.
            unitView.PlayAnimation("work", false);
            unitView.PlayAnimation("build", false);
        }
    }
}
