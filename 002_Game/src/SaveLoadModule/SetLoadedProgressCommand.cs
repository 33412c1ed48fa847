/*
 * Pushes a loaded PlayerProgress into the running game. Execute first writes the saved time into
 * the game time entity's game_time_value stat. It then builds each saved unit through UnitBuilder
 * and moves the unit's view to its saved position. The progress service must hold a Progress, and
 * the game time entity must be registered before Execute runs.
 */
using System.Collections.Generic;
using System.Linq;
using CommandService;
using EntityService;
using Game.QuestModule;
using Game.Systems;
using Game.TimeManagement;
using Game.Units;
using Game.Utils;
using UnityEngine;

namespace Game.SaveLoadModule
{
    public class SetLoadedProgressCommand : Command
    {
        public override string Id => "SetLoadedProgressCommand";

        private readonly UnitBuilder _unitBuilder;
        private readonly IProgressService _progressService;
        private readonly EntityStorage _entityStorage;

        public SetLoadedProgressCommand(UnitBuilder unitBuilder, IProgressService progressService,
            EntityStorage entityStorage)
        {
            _unitBuilder = unitBuilder;
            _progressService = progressService;
            _entityStorage = entityStorage;
        }

        public void Execute()
        {
            SetGameTime();
            SetUnits();
        }

        private void SetGameTime()
        {
            var gameTimeProgress = _progressService.Progress.TimeData;
            var gameTime = _entityStorage.GetSingleByType<GameTimeEntity>();
            gameTime.Stats.Set("game_time_value", gameTimeProgress);
        }

        /// <summary>
        /// Each unit is built with its saved id, so ids stay the same from one save to the next. If
        /// the builder returns something other than a UnitEntity, the cast gives null and the next
        /// line throws.
        /// </summary>
        private void SetUnits()
        {
            var unitsProgress = _progressService.Progress.UnitsData;

            foreach (var data in unitsProgress)
            {
                var unit = _unitBuilder.Build(data.ModelId, data.Id) as UnitEntity;
                // The position is applied after building, on the view stored under unit_view_key,
                // with the saved Vector3Data turned back into a Unity vector.
                unit.Stats.Get<UnitView>("unit_view_key", null).Value.SetPosition(data.Position.AsUnityVector());
            }
        }

        private void SetQuests()
        {
            var questProgressList = _progressService.Progress.QuestProgressData;
            var questStorage = _entityStorage.GetSingleByType<QuestSystemEntity>();

            foreach (var progressData in questProgressList)
            {
                questStorage.LoadQuest(progressData);
            }
        }

        private void SetSchedules()
        {
            var scheduleDataList = _progressService.Progress.SchedulesData;
            var gameplayEntity = _entityStorage.GetSingleByType<GameplayEntity>();
            var schedulesEntity = _entityStorage.GetSingleByType<UnitsSchedulesEntity>();
            var units = gameplayEntity.Stats.Get<HashSet<UnitEntity>>("gameplay_units", null).Value;
            var structures = Object.FindObjectsOfType<TestStructure>();

            foreach (var data in scheduleDataList)
            {
                var unit = units.FirstOrDefault(x => x.Guid == data.UnitId);
                if (unit == null)
                {
                    Debug.LogWarning($"Unit with ID {data.UnitId} not found!");
                    continue;
                }

                var schedule = new ScheduleData();
                foreach (var structureId in data.StructureId)
                {
                    var structure = structures.FirstOrDefault(s => s.Guid == structureId);
                    if (structure != null)
                    {
                        continue;
                    }
                    else
                    {
                        Debug.LogWarning($"Structure with ID {structureId} not found in scene!");
                    }
                }

                schedulesEntity.SetSchedule(unit, schedule);
            }
        }
    }
}
