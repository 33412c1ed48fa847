/*
 * Stores one schedule per unit, replacing any earlier one for that unit, and invokes
 * SchedulesChanged with the new schedule after each set, when a handler is attached.
 */
using System;
using System.Collections.Generic;
using EntityService;
using Game.Units;

namespace Game.Systems
{
    [Obsolete]
    public class UnitsSchedulesEntity : IEntity
    {
        public readonly Dictionary<UnitEntity, ScheduleData> UnitSchedules = new();
        public Action<ScheduleData> SchedulesChanged;
        public string Guid => "UnitsSchedulesEntity";

        public void SetSchedule(UnitEntity unitEntity, ScheduleData scheduleData)
        {
            UnitSchedules[unitEntity] = scheduleData;
            SchedulesChanged?.Invoke(scheduleData);
        }
    }
}
