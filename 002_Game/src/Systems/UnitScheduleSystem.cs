/*
 * Runs one unit through its schedule using its own UnitWorkSystem. While subscribed to the
 * game-hour stat, each hour change looks up the schedule entry covering that hour. It then either
 * assigns that entry's structure or stops the unit and sends it idle. Init must run first, because
 * it creates the work system and reads the unit's shift index. The unit_has_urgent_work and
 * unit_has_briefing stats suppress scheduled starts. _isSubscribedToTime keeps the hour handler
 * attached at most once, so repeated ResumeWork calls do not stack handlers.
 */
using System;
using EntityService;
using Game.TimeManagement;
using Game.Units;
using Game.WorkShift;
using StateMachineService;
using UnityEngine;
using Zenject;

namespace Game.Systems
{
    public class UnitScheduleSystem : IDisposable
    {
        private readonly IInstantiator _instantiator;
        private readonly CommandService.ICommandStorage _commandStorage;
        private readonly EntityStorage _entityStorage;

        private bool _isSubscribedToTime = false;
        private UnitWorkSystem _unitWorkSystem;
        private UnitEntity _unitEntity;
        private ScheduleData _scheduleData;
        /// <summary>
        /// Read once in Init and used only to look up the shift end hour in CheckSchedule.
        /// </summary>
        private int _shiftIndex;
        private int _shiftStartTime;
        private int _workDuration;

        public UnitScheduleSystem(IInstantiator instantiator, CommandService.ICommandStorage commandStorage,
            EntityStorage entityStorage)
        {
            _instantiator = instantiator;
            _commandStorage = commandStorage;
            _entityStorage = entityStorage;
        }

        public void Init(UnitEntity unitEntity)
        {
            var workShift = _entityStorage.GetSingleByType<WorkShiftEntity>();
            _shiftIndex = workShift.GetUnitShiftNumber(unitEntity);

            _unitEntity = unitEntity;
            _unitWorkSystem = _instantiator.Instantiate<UnitWorkSystem>();
            _unitWorkSystem.Init(_unitEntity);
        }

        public void SetSchedule(ScheduleData scheduleData)
        {
            // The handler is detached first, so a unit with urgent work is left with no hour
            // handler until ResumeWork runs.
            UnSubscribeToTime();
            _scheduleData = scheduleData;

            // With urgent work pending, the new schedule is stored but no work starts.
            if (_unitEntity.Stats.Get("unit_has_urgent_work", false).Value)
            {
                return;
            }

            ResumeWork();
        }

        public void ResumeWork()
        {

            var gameTime = _entityStorage.GetSingleByType<GameTimeEntity>();
            var hour = gameTime.Stats.Get("game_time_hour", 0).Value;

            // Checks the current hour at once instead of waiting for the next hour change, then
            // keeps listening.
            TryStartWork(hour);
            SubscribeToTime();
        }

        public void StopWork()
        {
            UnSubscribeToTime();
            _unitWorkSystem.StopCurrentWork();
        }

        private void SubscribeToTime()
        {
            if (_isSubscribedToTime) return;

            var gameTime = _entityStorage.GetSingleByType<GameTimeEntity>();
            gameTime.Stats.Get("game_time_hour", 0).OnValueChange += CheckSchedule;
            _isSubscribedToTime = true;
        }

        private void UnSubscribeToTime()
        {
            if (!_isSubscribedToTime) return;

            var gameTime = _entityStorage.GetSingleByType<GameTimeEntity>();
            gameTime.Stats.Get("game_time_hour", 0).OnValueChange -= CheckSchedule;
            _isSubscribedToTime = false;
        }

        private void CheckSchedule(StatChangeData<int> data)
        {
            var workShift = _entityStorage.GetSingleByType<WorkShiftEntity>();
            var endTime = workShift.GetShiftEndTime(_shiftIndex);
            // Wraps one day, so a shift ending at 26 matches hour 2; values from 48 up would not
            // reach 0..23.
            endTime = endTime >= 24 ? endTime - 24 : endTime;

            // At the shift-end hour the handler returns without starting or stopping anything.
            if (endTime == data.NewValue)
            {
                Debug.Log($"[ScheduleSystem] Unit reached end of shift at hour {data.NewValue}");
                return;
            }

            var hour = data.NewValue;

            if (_unitEntity.Stats.Get("unit_has_urgent_work", false).Value)
            {
                return;
            }

            TryStartWork(hour);
        }

        private void TryStartWork(int hour)
        {
            if (_unitEntity.Stats.Get("unit_has_briefing", false).Value)
            {
                return;
            }

            // Находим нужное задание по времени
            if (!FindWorkForHour(hour, out var workData))
            {
                StopAndSendIdle();
                return;
            }

            var structure = workData.StructureEntity;
            // The structure's Busy module decides whether this unit may take it.
            var busyModule = ((ModularStructure)structure).Modules[StructureModuleType.Busy] as BusyModule;

            // Если структура занята - проверяем что занят не нашим юнитом
            if (busyModule.AssignedUnitEntity != _unitEntity && busyModule.IsBusy)
            {
                StopAndSendIdle();
                return;
            }

            // Если структура не назначена или назначена нам, или свободна - начинаем работу
            if (busyModule.AssignedUnitEntity == null || busyModule.AssignedUnitEntity == _unitEntity)
            {
                _unitWorkSystem.SetWork(structure);
            }
            else if (busyModule.AssignedUnitEntity != _unitEntity && !busyModule.IsBusy)
            {
                _unitWorkSystem.SetWork(structure);
            }
        }

        private void StopAndSendIdle()
        {
            // Current work is stopped before the idle command runs, and the idle command itself
            // does nothing for a resting unit.
            _unitWorkSystem.StopCurrentWork();
            _commandStorage.Get<SendUnitToIdleCommand>().Execute(_unitEntity);
        }

        private bool FindWorkForHour(int hour, out WorkData workData)
        {
            // With no schedule set, no entry matches and TryStartWork sends the unit idle.
            if (_scheduleData != null)
            {
                for (int i = 0; i < _scheduleData.Works.Count; i++)
                {
                    var work = _scheduleData.Works[i];
                    // Half-open range: StartTime 8 with Duration 4 matches hours 8 through 11, and
                    // StartTime 23 with Duration 3 hours 23, 0 and 1; the first matching entry wins.
                    if ((hour - work.StartTime + 24) % 24 < work.Duration)
                    {
                        workData = work;
                        return true;
                    }
                }
            }

            workData = default;
            return false;
        }

        /// <summary>
        /// Detaches the hour handler before disposing the work system created in Init.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeToTime();
            _unitWorkSystem.Dispose();
        }
    }
}
