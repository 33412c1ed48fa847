using System.Collections.Generic;
using System.Linq;
using EntityService;
using Game.IdleRoom;
using Game.Systems;
using Game.TimeManagement;
using Game.Units;
using Game.Units.States;
using StateMachineService;
using UniRx;

namespace Game.WorkShift
{
    /// <summary>
    /// Changes the running shift by game hour: the leaving units walk to the idle room's exit and
    /// stop their schedule work, the arriving units walk into the room and resume theirs.
    /// </summary>
    public class WorkShiftSystem : SystemBase
    {
        private readonly EntityStorage _entityStorage;

        private WorkShiftEntity _workShift;
        private IdleRoomEntity _idleRoom;
        private Stat<int> _hourStat;

        public WorkShiftSystem(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// Starts the shift of the current hour at once, sending every other unit out.
        /// </summary>
        public override void Init()
        {
            _workShift = _entityStorage.GetSingleByType<WorkShiftEntity>();
            _idleRoom = _entityStorage.GetSingleByType<IdleRoomEntity>();
            _hourStat = _entityStorage.GetSingleByType<GameTimeEntity>().Stats.Get(GameTimeEntity.GameTimeHour, 0);

            var shift = _workShift.GetShiftIndexByHour(_hourStat.Value);
            var offShiftUnits = _workShift.UnitSchedules.Keys
                .Where(unit => _workShift.GetUnitShiftNumber(unit) != shift).ToArray();
            ChangeShift(shift, offShiftUnits);

            _hourStat.OnValueChange += OnHourChanged;
        }

        private void OnHourChanged(StatChangeData<int> data)
        {
            var shift = _workShift.GetShiftIndexByHour(data.NewValue);
            if (shift == _workShift.CurrentShift)
                return;

            ChangeShift(shift, _workShift.GetCurrentUnits().ToArray());
        }

        private void ChangeShift(int shift, IEnumerable<UnitEntity> leavingUnits)
        {
            _workShift.SetCurrentShift(shift);

            foreach (var unit in leavingUnits)
            {
                MessageBroker.Default.Publish(new StopScheduleWork { UnitEntity = unit });
                unit.Stats.Set(UnitEntity.MoveTarget, _idleRoom.GetExitPosition());
                unit.Stats.Get<StateMachine>(UnitEntity.SMkey).Value.Change<UnitEndShiftState>();
            }

            foreach (var unit in _workShift.GetCurrentUnits().ToArray())
            {
                unit.Stats.Set(UnitEntity.MoveTarget, _idleRoom.GetRoomPosition());
                unit.Stats.Get<StateMachine>(UnitEntity.SMkey).Value.Change<UnitStartShiftState>();
                // Resumed after the walk in has started, so a unit with work for this hour turns
                // from the room to its structure.
                MessageBroker.Default.Publish(new ResumeScheduleWork { UnitEntity = unit });
            }

            MessageBroker.Default.Publish(new ShiftChangedMessage());
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_hourStat != null)
                _hourStat.OnValueChange -= OnHourChanged;
        }
    }
}
