/*
 * Runs a unit's regular work shift at one modular structure, counting the busy module's time down
 * by one per game-time change while the unit is working. Init must run before SetWork. SetWork
 * claims the structure's busy module, sends the unit to its work position and subscribes OnTick.
 * Stopping keeps the remaining time, so returning to the same structure resumes where it left off,
 * while a different structure starts from its full time. A broken emergency module hands the
 * structure to UrgentWorkEntity instead of counting, and completion raises UnitEndWork.
 */
using System;
using System.Collections.Generic;
using Game.Units;
using UnityEngine;
using Zenject;
using Services;
using Game.Units.States;
using Game.TimeManagement;
using EntityService;

namespace Game.Systems
{
    public class UnitWorkSystem : IDisposable
    {
        private readonly EntityService.EntityStorage _entityStorage;
        private readonly ISpriteAssetManager _spriteAssetManager;
        private GameTimeEntity _gameTimeEntity;
        private UnitEntity _unitEntity;
        public StructureEntity CurrentStructure { get; private set; }
        
        private BusyModule _busyModule;
        private EmergencyModule _emergencyModule;
        
        private float _totalTime;
        private float _remainingTime;
        private bool _unitHasWork;

        /// <summary>
        /// Raised once the countdown reaches zero, after the work has been stopped and the saved
        /// time discarded.
        /// </summary>
        public Action UnitEndWork;

        // --- Для сохранения прогресса ---
        private float _savedRemainingTime = -1f;

        public UnitWorkSystem(
            EntityService.EntityStorage entityStorage,
            ISpriteAssetManager spriteAssetManager)
        {
            _entityStorage = entityStorage;
            _spriteAssetManager = spriteAssetManager;
        }

        public void Init(UnitEntity unitEntity)
        {
            _unitEntity = unitEntity;
            _gameTimeEntity = _entityStorage.GetSingleByType<GameTimeEntity>();
        }

        public void SetWork(StructureEntity structure)
        {
            // --- ЕСЛИ ТА ЖЕ СТРУКТУРА, ПРОДОЛЖАЕМ С СОХРАНЁННОГО ВРЕМЕНИ ---
            bool isSameStructure = structure == CurrentStructure;
            
            // The structures are compared before this call because CurrentStructure is replaced
            // right after it; the call copies the running time into _savedRemainingTime.
            StopCurrentWork(); // сохраняет текущее время, если работа шла

            CurrentStructure = structure;
            // The structure must be a ModularStructure; the cast throws for any other type.
            _busyModule = ((ModularStructure)structure).Modules[StructureModuleType.Busy] as BusyModule;
            _emergencyModule = ((ModularStructure)structure).Modules[StructureModuleType.Emergency] as EmergencyModule;
            
            // Восстанавливаем время, если это та же структура
            if (_savedRemainingTime > 0f && isSameStructure)
            {
                // Example: TotalTime 20, interrupted after 5 ticks, saves 15; SetWork on the same
                // structure resumes at 15, while another structure starts at its own TotalTime.
                _remainingTime = _savedRemainingTime;
                Debug.Log($"[WorkSystem] Resuming work on {CurrentStructure.ModelId} from {_remainingTime}s");
            }
            else
            {
                _remainingTime = _busyModule.TotalTime;
                Debug.Log($"[WorkSystem] Starting work on {CurrentStructure.ModelId} with {_remainingTime}s");
            }

            // The saved value is consumed here so a later switch cannot reuse it.
            _savedRemainingTime = -1f;
            _unitHasWork = true;

            // StopCurrentWork above has just detached OnTick, so this subscription does not stack
            // with an earlier one.
            _gameTimeEntity.Stats.Get(GameTimeStatProperties.GameTimeValue).OnValueChange += OnTick;
            StartCurrentWork();
        }

        public void StopCurrentWork()
        {
            // Progress is saved only while work is running and a busy module exists; the module is
            // then reset.
            if (_unitHasWork && _busyModule != null)
            {
                // --- СОХРАНЯЕМ ТЕКУЩЕЕ ВРЕМЯ ПЕРЕД СБРОСОМ ---
                _savedRemainingTime = _remainingTime;
                _busyModule.Reset();
            }

            _unitHasWork = false;
            _gameTimeEntity.Stats.Get(GameTimeStatProperties.GameTimeValue).OnValueChange -= OnTick;
        }

        private void OnTick(StatChangeData<TimeSpan> timeSpan)
        {
            // Ticks while the unit is walking or otherwise not working leave the time untouched.
            if (_unitHasWork == false || _unitEntity.Stats.Get(UnitStatProperties.UnitIsWorking).Value == false)
            {
                return;
            }

            // While the module is broken, each tick requests urgent work for this structure and
            // the countdown pauses; UrgentWorkEntity returns early if this unit is already
            // assigned there.
            if (_emergencyModule.IsBroken)
            {
                var urgentWorkEntity = _entityStorage.GetSingleByType<UrgentWorkEntity>();
                urgentWorkEntity.SetUrgentWork(new UrgentWorkData()
                {
                    Structures = new List<StructureEntity>() { CurrentStructure },
                    CurrentUnit = _unitEntity
                });
                
                return;
            }
            
            HandleWork();
        }

        private void HandleWork()
        {
            // One step per tick, mirrored into _savedRemainingTime so an interruption at any point
            // keeps the latest value.
            _remainingTime--;
            _savedRemainingTime = _remainingTime; // обновляем сохранённое время
            FillProgressBar();
            if (_remainingTime <= 0f)
            {
                _gameTimeEntity.Stats.Get(GameTimeStatProperties.GameTimeValue).OnValueChange -= OnTick;
                StopCurrentWork();
                _unitHasWork = false;
                // StopCurrentWork has just copied the finished time (zero or below) into the saved
                // value; discarding it makes the next SetWork on this structure start from full
                // time.
                _savedRemainingTime = -1f; // сбрасываем после завершения
                UnitEndWork?.Invoke();
            }
        }

        private void StartCurrentWork()
        {
            if (_busyModule == null)
            {
                Debug.LogWarning("[WorkSystem] Cannot start work: BusyModule is null.");
                return;
            }

            // Claims the busy module and targets its WorkPosition; the move state carries the unit
            // there, and OnTick counts only once the unit reports it is working.
            _busyModule.StartWork(_unitEntity);
            _unitEntity.Stats.Set(UnitStatProperties.IsResting, false);
            _unitEntity.Stats.Set(UnitStatProperties.UnitTarget, _busyModule.WorkPosition);
            _unitEntity.Stats.Set(UnitStatProperties.UnitActionType, UnitActionType.Work);
            _unitEntity.Stats.Set(UnitStatProperties.UnitActionTypeSprite, _spriteAssetManager.GetSprite("unit_work_state"));
            _unitEntity.Stats.Get(UnitStatProperties.UnitSm).Value.Change<UnitMoveState>();
            _unitEntity.ShowCurrentActionSprite(false);
        }

        private void FillProgressBar()
        {
            var totalTime = _busyModule.TotalTime;
            // Example: TotalTime 20 with 15 left gives 0.25.
            var value = Mathf.Clamp01(1 - (_remainingTime / totalTime));
            _unitEntity.Stats.Get(UnitStatProperties.View).Value.SetProgressBarValue(value);
        }

        public void Dispose()
        {
            // Keeps the remaining time and detaches OnTick, the same as an interruption.
            StopCurrentWork();
        }
    }
}
