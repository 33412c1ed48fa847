/*
 * Copies the live game state into the current PlayerProgress and stores it as JSON in PlayerPrefs.
 * SaveProgress refreshes game time, units and quests in turn, then serialises the whole object.
 * Fields it does not refresh, such as schedules, keep whatever the progress object already held.
 * The progress service must already hold a Progress, set by a load or by new-game init.
 */
using System;
using System.Collections.Generic;
using CommandService;
using EntityService;
using Game.QuestModule;
using Game.TimeManagement;
using Game.Units;
using Game.Utils;
using UnityEngine;

namespace Game.SaveLoadModule
{
    public class SaveProgressCommand : Command
    {
        public override string Id => "SaveProgressCommand";

        /// <summary>
        /// The PlayerPrefs key for the save: LoadProgressCommand reads it, and new-game init
        /// removes it along with every other key.
        /// </summary>
        public const string ProgressKey = "progress_key";

        private readonly IProgressService _progressService;
        private readonly EntityStorage _entityStorage;

        public SaveProgressCommand(IProgressService progressService, EntityStorage entityStorage)
        {
            _progressService = progressService;
            _entityStorage = entityStorage;
        }

        public void SaveProgress()
        {
            SaveGameTime();
            SaveUnits();
            SaveQuests();
            // Serialising last means the stored JSON contains all three refreshed fields.
            PlayerPrefs.SetString(ProgressKey, _progressService.Progress.ToJson());
        }

        /// <summary>
        /// Replaces the saved quest list with one entry for each quest in ActiveQuests, in any
        /// status. The progress values are copied into a new dictionary, so the save does not share
        /// the quest's live data.
        /// </summary>
        private void SaveQuests()
        {
            var questStorage = _entityStorage.GetSingleByType<QuestSystemEntity>();
            var questProgressList = new List<QuestProgressData>();
            foreach (var activeQuest in questStorage.ActiveQuests)
            {
                var quest = activeQuest.Key;
                var questProgress = new QuestProgressData()
                {
                    QuestId = quest.Id,
                    ProgressValues = new(quest.ProgressCount),
                    EndTime = quest.EndTime.Value,
                    Status = quest.Status.Value
                };
                questProgressList.Add(questProgress);
            }

            _progressService.Progress.QuestProgressData = questProgressList;
        }

        private void SaveGameTime()
        {
            var gameTime = _entityStorage.GetSingleByType<GameTimeEntity>();
            var timeSpan = gameTime.Stats.Get("game_time_value", TimeSpan.Zero).Value;
            _progressService.Progress.TimeData = timeSpan;
        }

        /// <summary>
        /// Rebuilds the unit list from the live gameplay_units set, taking each unit's model key,
        /// its view's current position and its Guid. The Guid is what SetLoadedProgressCommand
        /// gives back to the builder.
        /// </summary>
        private void SaveUnits()
        {
            var gameplayEntity = _entityStorage.GetSingleByType<GameplayEntity>();
            var units = gameplayEntity.Stats.Get<HashSet<UnitEntity>>("gameplay_units", null).Value;

            var unitsData = new List<UnitProgressData>();
            foreach (var unit in units)
            {
                var unitData = new UnitProgressData()
                {
                    ModelId = unit.Stats.Get<string>("unit_model_key", null).Value,
                    Position = unit.Stats.Get<UnitView>("unit_view_key", null).Value.GetPosition().AsVectorData(),
                    Id = unit.Guid
                };
                unitsData.Add(unitData);
            }

            _progressService.Progress.UnitsData = unitsData;
        }

        private void SaveStructures()
        {
        }
    }
}
