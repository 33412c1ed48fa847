/*
 * Saved schedule for one unit, tied to it by UnitId and naming structures by id.
 */
using System.Collections.Generic;

namespace Game.SaveLoadModule
{
    public class SchedulesProgressData
    {
        public List<string> StructureId;
        public string UnitId;
        public float RemainingWorkTime;
        public int CurrentIndex;
    }
}
