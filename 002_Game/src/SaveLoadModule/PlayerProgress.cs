/*
 * Serializable save-game records. PlayerProgress holds everything that SaveProgressCommand writes
 * to PlayerPrefs as JSON and LoadProgressCommand reads back. UnitProgressData is one unit's id,
 * model and position.
 */
using System;
using System.Collections.Generic;
using Game.QuestModule;
using Game.Systems;

namespace Game.SaveLoadModule
{
    [Serializable]
    public class UnitProgressData
    {
        public string Id;
        public string ModelId;
        public Vector3Data Position;
    }
    
    [Serializable]
    public class PlayerProgress
    {
        public List<UnitProgressData> UnitsData;
        public TimeSpan TimeData;
        public List<StructureProgressData> StructureData;
        public List<SchedulesProgressData> SchedulesData;

        public List<QuestProgressData> QuestProgressData;
    }
}
