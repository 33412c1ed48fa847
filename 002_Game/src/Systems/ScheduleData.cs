/*
 * Ties one unit to its work entries, where the first entry covering an hour wins.
 */
using System.Collections.Generic;
using Game.Units;

namespace Game.Systems
{
    public class ScheduleData
    {
        public Game.Units.UnitEntity Unit;
        public List<WorkData> Works = new();
    }
}
