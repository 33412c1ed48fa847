using System;
using System.Collections.Generic;
using System.Linq;
using EntityService;
using Game.Systems;
using Game.Units;

namespace Game.WorkShift
{
    /// <summary>
    /// Splits the gameplay units into shifts and keeps one schedule per unit. Shift hours run from
    /// the start hour for ShiftLength hours, so an end hour can be 24 or more.
    /// </summary>
    public class WorkShiftEntity : IInitializableEntity
    {
        public const int ShiftLength = 12;

        public string Guid => "WorkShiftEntity";

        public readonly Dictionary<UnitEntity, ScheduleData> UnitSchedules = new();
        public Action<ScheduleData> SchedulesChanged;

        /// <summary>
        /// -1 until WorkShiftSystem starts the first shift.
        /// </summary>
        public int CurrentShift { get; private set; } = -1;

        private readonly int[] _shiftStartTimes = { 8, 20 };
        private readonly Dictionary<UnitEntity, int> _unitShifts = new();
        private readonly EntityStorage _entityStorage;

        public WorkShiftEntity(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// The units must be built and registered before this runs; they are split into shifts in
        /// build order, the first part to the first shift.
        /// </summary>
        public void Init()
        {
            var units = _entityStorage.GetByType<SceneEntity>().OfType<UnitEntity>().ToArray();

            for (int i = 0; i < units.Length; i++)
            {
                _unitShifts[units[i]] = i * _shiftStartTimes.Length / units.Length;
                UnitSchedules[units[i]] = new ScheduleData { Unit = units[i] };
            }
        }

        public int ShiftsCount => _shiftStartTimes.Length;

        public int GetShiftStartTime(int shiftIndex) => _shiftStartTimes[shiftIndex];

        public int GetShiftEndTime(int shiftIndex) => _shiftStartTimes[shiftIndex] + ShiftLength;

        /// <summary>
        /// The shift whose hours hold the given hour of the day; -1 if none does.
        /// </summary>
        public int GetShiftIndexByHour(int hour)
        {
            for (int i = 0; i < _shiftStartTimes.Length; i++)
            {
                if ((hour - _shiftStartTimes[i] + 24) % 24 < ShiftLength)
                    return i;
            }

            return -1;
        }

        public void SetCurrentShift(int shiftIndex) => CurrentShift = shiftIndex;

        public int GetUnitShiftNumber(UnitEntity unit) => _unitShifts[unit];

        public IEnumerable<UnitEntity> GetShiftUnits(int shiftIndex) =>
            _unitShifts.Where(pair => pair.Value == shiftIndex).Select(pair => pair.Key);

        public IEnumerable<UnitEntity> GetCurrentUnits() => GetShiftUnits(CurrentShift);

        /// <summary>
        /// Units of the running shift that have no scheduled work.
        /// </summary>
        public IReadOnlyList<UnitEntity> GetFreeUnits() =>
            GetCurrentUnits().Where(unit => UnitSchedules[unit].Works.Count == 0).ToList();

        public IReadOnlyDictionary<UnitEntity, ScheduleData> GetCurrentSchedule() =>
            GetCurrentUnits().ToDictionary(unit => unit, unit => UnitSchedules[unit]);

        public void SetSchedule(UnitEntity unit, ScheduleData scheduleData)
        {
            UnitSchedules[unit] = scheduleData;
            SchedulesChanged?.Invoke(scheduleData);
        }
    }
}
