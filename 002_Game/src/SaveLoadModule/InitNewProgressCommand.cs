/*
 * Builds the PlayerProgress for a new game and installs it in the progress service. It first wipes
 * all PlayerPrefs. It then sets the start time and an empty schedule list, places four starting
 * units, and adds a NotStarted entry for every quest model. StructureData is left unset.
 */
using System;
using System.Collections.Generic;
using CommandService;
using Game.Units;
using Game.Utils;
using UnityEngine;
using Game.QuestModule;
using ModelService;

namespace Game.SaveLoadModule
{
    public class InitNewProgressCommand : Command
    {
        public override string Id => "InitNewProgressCommand";

        private IProgressService _progressService;
        private IModelStorage _modelStorage;

        public InitNewProgressCommand(IProgressService progressService, IModelStorage modelStorage)
        {
            _progressService = progressService;
            _modelStorage = modelStorage;
        }

        public void InitProgress()
        {
            // Deletes every PlayerPrefs key. That includes the save stored under
            // SaveProgressCommand.ProgressKey and the sfx, music and mouse levels, so those fall
            // back to their defaults the next time they are read.
            PlayerPrefs.DeleteAll();
            var progress = new PlayerProgress();
            InitGameTime(progress);
            InitSchedule(progress);
            InitUnits(progress);
            InitQuests(progress);

            _progressService.Progress = progress;
        }

        private static void InitSchedule(PlayerProgress progress) => progress.SchedulesData = new List<SchedulesProgressData>();
        /// <summary>
        /// Starts the clock at day 1, 08:00, because TimeSpan(1, 8, 0, 0) is 32 hours.
        /// </summary>
        private static void InitGameTime(PlayerProgress progress) => progress.TimeData = new TimeSpan(1, 8, 0, 0);

        /// <summary>
        /// Creates four units, bear_1 to bear_4, each with a new GUID, placed one unit apart along
        /// x from 1 to 4 at y and z 0.
        /// </summary>
        private static void InitUnits(PlayerProgress progress) => 
            progress.UnitsData = new List<UnitProgressData>
            {
                new()
                {
                    Id = Guid.NewGuid().ToString(),
                    ModelId = "bear_1",
                    Position = new Vector3Data(1, 0, 0)
                },
                new()
                {
                    Id = Guid.NewGuid().ToString(),
                    ModelId = "bear_2",
                    Position = new Vector3Data(2, 0, 0)
                },
                new()
                {
                    Id = Guid.NewGuid().ToString(),
                    ModelId = "bear_3",
                    Position = new Vector3Data(3, 0, 0)
                },
                new()
                {
                    Id = Guid.NewGuid().ToString(),
                    ModelId = "bear_4",
                    Position = new Vector3Data(4, 0, 0)
                }
            };
        /// <summary>
        /// Seeds one saved entry for each quest model, with progress 0 for every task and EndTime
        /// equal to the model's Time in hours. For example, Time 5 gives 05:00:00, which matches
        /// what CreateQuest sets for a new quest.
        /// </summary>
        private void InitQuests(PlayerProgress progress) 
        {
            var allQuestModels = _modelStorage.GetAllItems<QuestModel>();
            progress.QuestProgressData = new();
            foreach (var q in allQuestModels)
            {
                var progressValues = new Dictionary<string, int>();
                foreach (var task in q.TaskList)
                    progressValues[task.Key] = 0;

                var quest = new QuestProgressData()
                {
                    QuestId = q.Id,
                    Status = QuestStatus.NotStarted,
                    EndTime = new TimeSpan(q.Time, 0, 0),
                    ProgressValues = new Dictionary<string, int>(progressValues)
                };
                progress.QuestProgressData.Add(quest);
            }
        }
    }
}
