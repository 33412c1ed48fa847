/*
 * Keeps one UnitScheduleSystem per unit and passes each unit's schedule on to it. Init creates
 * systems for the schedules already in the work shift and subscribes to schedule changes; a change
 * for an unknown unit creates its system on demand. Stop and resume requests arrive as
 * MessageBroker messages, subscribed in the constructor, so they may arrive before Init. That is
 * why both handlers check the dictionary first.
 */
using UnityEngine;
using Game.Units;
using UniRx;
using Zenject;
using EntityService;
using Game.TimeManagement;
using Game.WorkShift;

namespace Game.Systems
{
    public class ScheduleSystem : SystemBase, IEntity
    {
        private readonly EntityStorage _entityStorage;
        private readonly IInstantiator _instantiator;
        private CommandService.ICommandStorage _commandStorage;
        public string Guid => "ScheduleSystem";

        /// <summary>
        /// Maps each unit to its own schedule system; entries are added but never removed here.
        /// </summary>
        private System.Collections.Generic.Dictionary<UnitEntity, UnitScheduleSystem> _unitScheduleSystems = new();

        public ScheduleSystem(EntityStorage entityStorage, IInstantiator instantiator,
             CommandService.ICommandStorage commandStorage)
        {
            _entityStorage = entityStorage;
            _instantiator = instantiator;
            _commandStorage = commandStorage;

            // Subscribed in the constructor and tied to CompositeDisposable, so base disposal ends
            // both message subscriptions.
            MessageBroker.Default.Receive<StopScheduleWork>()
                .Subscribe(x => StopWork(x.UnitEntity))
                .AddTo(CompositeDisposable);
            MessageBroker.Default.Receive<ResumeScheduleWork>()
                .Subscribe(x => ResumeWork(x.UnitEntity))
                .AddTo(CompositeDisposable);
        }

        public override void Init()
        {
            var workShift = _entityStorage.GetSingleByType<WorkShiftEntity>();
            workShift.SchedulesChanged += UpdateWorkSystem;

            foreach (var schedule in workShift.UnitSchedules.Values)
            {
                var unitScheduleSystem =_instantiator.Instantiate<UnitScheduleSystem>();
                unitScheduleSystem.Init(schedule.Unit);
                // Dictionary.Add throws if the unit already has a system.
                _unitScheduleSystems.Add(schedule.Unit, unitScheduleSystem);
            }
        }

        private void StopWork(UnitEntity unit)
        {
            var workShift = _entityStorage.GetSingleByType<WorkShiftEntity>();
            var currentUnits = workShift.GetCurrentUnits();

            if (_unitScheduleSystems.ContainsKey(unit))
                _unitScheduleSystems[unit].StopWork();

            // After one unit stops, every other current unit gets its schedule re-applied. Through
            // SetSchedule and ResumeWork, each of them re-checks its work for the current hour.
            foreach (var currentUnit in currentUnits)
            {
                if (currentUnit == unit)
                    continue;
                UpdateWorkSystem(workShift.UnitSchedules[currentUnit]);
            }
        }

        private void ResumeWork(UnitEntity unit)
        {
            if (_unitScheduleSystems.ContainsKey(unit))
                _unitScheduleSystems[unit].ResumeWork();
        }

        private void UpdateWorkSystem(ScheduleData scheduleData)
        {
            // Units that appear only after Init get their system the first time their schedule
            // changes.
            if (!_unitScheduleSystems.ContainsKey(scheduleData.Unit))
            {
                var unitScheduleSystem = _instantiator.Instantiate<UnitScheduleSystem>();
                unitScheduleSystem.Init(scheduleData.Unit);
                _unitScheduleSystems.Add(scheduleData.Unit, unitScheduleSystem);
            }

            _unitScheduleSystems[scheduleData.Unit].SetSchedule(scheduleData);
        }

        public bool TryGetScheduleSystem(UnitEntity unit, out UnitScheduleSystem system)
        {
            return _unitScheduleSystems.TryGetValue(unit, out system);
        }

        public override void Dispose()
        {
            base.Dispose();

            // Detaches the handler from every WorkShiftEntity in storage, not only the single one
            // used in Init.
            foreach (var workShift in _entityStorage.GetByType<WorkShiftEntity>())
                workShift.SchedulesChanged -= UpdateWorkSystem;
        }
    }
}
