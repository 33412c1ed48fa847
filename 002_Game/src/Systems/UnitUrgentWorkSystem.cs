/*
 * Drives one unit through an ordered list of structures that need construction or repair. SetWork
 * stores the list, and StartWork scans it from _index for the next structure whose state module is
 * Constructing or Repairing and has the matching module. It then sends the unit there and
 * subscribes OnTick to game-time changes. Each tick while the unit is working takes one off the
 * module's TimeLeft and updates the progress bar. When TimeLeft reaches zero the scan moves on,
 * and when no work is left StopWork releases the unit in UrgentWorkEntity and publishes
 * ResumeScheduleWork. AssignUnit must come before SetWork, StopWork and Dispose, since they use
 * the unit and game-time entity it stores.
 */
using System;
using System.Collections.Generic;
using Game.Structures;
using Game.Units;
using UnityEngine;
using Zenject;
using Services;
using UniRx;
using Game.Units.States;
using Game.TimeManagement;
using EntityService;

namespace Game.Systems
{
    public class UnitUrgentWorkSystem : IDisposable
    {
        private readonly EntityService.EntityStorage _entityStorage;
        private readonly CommandService.ICommandStorage _commandStorage;
        private GameTimeEntity _gameTimeEntity;
        private UnitEntity _unitEntity;
        private IUnitInteractionModule _unitInteractionModule;
        private BusyModule _busyModule;
        private List<StructureEntity> _structures;
        /// <summary>
        /// Position in _structures of the structure being worked on; it stays on that structure
        /// while work runs and goes back to 0 in StopWork.
        /// </summary>
        private int _index;
        /// <summary>
        /// Becomes true on the first working tick at a site; reset whenever a tick finds the unit
        /// not working, so StartConstruction fires again when work resumes.
        /// </summary>
        private bool _startHandle;
        private readonly ISpriteAssetManager _spriteAssetManager;
        private UniRx.CompositeDisposable _disposable = new();
        
        public UnitUrgentWorkSystem(
            EntityService.EntityStorage entityStorage, 
            CommandService.ICommandStorage commandStorage,
            ISpriteAssetManager spriteAssetManager)
        {
            _entityStorage = entityStorage;
            _commandStorage = commandStorage;
            _spriteAssetManager = spriteAssetManager;
        }

        public void AssignUnit(UnitEntity unitEntity)
        {
            _unitEntity = unitEntity;
            _gameTimeEntity = _entityStorage.GetSingleByType<GameTimeEntity>();
        }
        
        public void SetWork(List<StructureEntity> structures)
        {
            // The action type is set to Construction up front; StartWork overwrites it with Repair
            // if the structure it finds is being repaired.
            _unitEntity.Stats.Set(UnitStatProperties.UnitActionType, UnitActionType.Construction);
            _unitEntity.Stats.Set(UnitStatProperties.UnitActionTypeSprite, _spriteAssetManager.GetSprite("unit_construction_state"));
            
            _structures = structures;
            StartWork();
        }
        
        private void StartWork()
        {
            _unitEntity.Stats.Set(UnitStatProperties.UnitHasUrgentWork, true);

            // Cleared so a module from the previous structure is never reused when the scan finds
            // nothing.
            _unitInteractionModule = null;
            _busyModule = null;

            while (_index < _structures.Count)
            {
                var structure = _structures[_index];
                if (structure == null)
                {
                    // structure already destroyed → skip
                    _index++;
                    continue;
                }

                // Structures that are not a ModularStructure are passed over by the _index++ at
                // the end of the loop.
                if (structure is ModularStructure modular)
                {
                    if (!modular.Modules.TryGetValue(StructureModuleType.Controller, out var controllerModule))
                    {
                        _index++;
                        continue;
                    }

                    bool isWorkFound = false;

                    if (controllerModule is StatesModule statesModule)
                    {
                        // A null StateProperty, or any state other than Constructing or Repairing,
                        // leaves isWorkFound false and the scan moves on.
                        switch (statesModule.StateProperty?.Value)
                        {
                            case ModularStructureStateId.Constructing:
                                if (modular.Modules.TryGetValue(StructureModuleType.Construction, out var constructionModule))
                                {
                                    // The as-cast yields null for a module of another type, and
                                    // the check after the loop then ends the work.
                                    _unitInteractionModule = constructionModule as ConstructionModule;
                                    _busyModule = modular.Modules[StructureModuleType.Busy] as BusyModule;
                                    _unitEntity.Stats.Set(UnitStatProperties.UnitActionType, UnitActionType.Construction);
                                    isWorkFound = true;
                                }
                                break;

                            case ModularStructureStateId.Repairing:
                                if (modular.Modules.TryGetValue(StructureModuleType.Emergency, out var repairModule))
                                {
                                    _unitInteractionModule = repairModule as EmergencyModule;
                                    _busyModule = modular.Modules[StructureModuleType.Busy] as BusyModule;
                                    _unitEntity.Stats.Set(UnitStatProperties.UnitActionType, UnitActionType.Repair);
                                    isWorkFound = true;
                                }
                                break;
                        }
                    }

                    if (isWorkFound)
                    {
                        // Leaves the loop without advancing, so _index points at the structure now
                        // being worked on.
                        break;
                    }
                }

                _index++;
            }

            // Example: with three structures and only the second under construction, the scan
            // stops at _index 1 and the unit is sent there; with none, _index reaches 3 and
            // StopWork runs.
            if (_index < _structures.Count && _unitInteractionModule != null)
            {
                SendUnitToWork();
                _gameTimeEntity.Stats.Get(GameTimeStatProperties.GameTimeValue).OnValueChange += OnTick;
            }
            else
            {
                StopWork();    
            }
        }

        /// <summary>
        /// Ends the urgent run: it frees the unit's entry in UrgentWorkEntity, clears the urgent
        /// flag, hands the unit back to its schedule, stops tick handling and rewinds _index so the
        /// next SetWork scans from the start.
        /// </summary>
        public void StopWork()
        {
            var urgentWorkEntity = _entityStorage.GetSingleByType<UrgentWorkEntity>();
            urgentWorkEntity.ReleaseWorker(_unitEntity);
            
            _unitEntity.Stats.Set(UnitStatProperties.UnitHasUrgentWork, false);
            MessageBroker.Default.Publish(new ResumeScheduleWork { UnitEntity = _unitEntity });
            _gameTimeEntity.Stats.Get(GameTimeStatProperties.GameTimeValue).OnValueChange -= OnTick;
            _index = 0;
        }

        private void OnTick(StatChangeData<TimeSpan> obj)
        {
            // Ticks that arrive while the unit is still walking, or otherwise not working, count
            // nothing.
            if (_unitEntity.Stats.Get(UnitStatProperties.UnitIsWorking).Value == false)
            {
                _startHandle = false;
                return;
            }

            HandleWork();

            // Construction is started once per working stretch, on the first working tick and
            // after HandleWork has already taken its first step.
            if (!_startHandle)
            {
                _startHandle = true;
                if (_unitInteractionModule is ConstructionModule constructionModule)
                {
                    constructionModule.StartConstruction.Execute();
                }
            }
        }

        private void HandleWork()
        {
            // With no module to work on, the scan moves past this structure and runs again.
            if (_unitInteractionModule == null)
            {
                _index++;
                StartWork();
                return;
            }
            
            // Takes one unit of TimeLeft per game-time change, whatever span the change covers.
            _unitInteractionModule.TimeLeft -= 1;
            FillProgressBar();
            if (_unitInteractionModule.TimeLeft <= 0f)
            {
                // Unsubscribed before StartWork because StartWork subscribes again when it finds
                // the next structure; without this the handler would be attached twice and count
                // double.
                _gameTimeEntity.Stats.Get(GameTimeStatProperties.GameTimeValue).OnValueChange -= OnTick;
                _index++;
                StartWork();
            }
        }

        private void FillProgressBar()
        {
            var totalTime = _unitInteractionModule.TotalTime;
            var remainingTime = _unitInteractionModule.TimeLeft;
            // Example: TotalTime 10 and TimeLeft 7 give 1 - 0.7 = 0.3; Clamp01 keeps a negative
            // TimeLeft from pushing the bar past 1.
            var value = Mathf.Clamp01(1 - (remainingTime / totalTime));
            _unitEntity.Stats.Get(UnitStatProperties.View).Value.SetProgressBarValue(value);
        }
        
        /// <summary>
        /// Points the unit at the world position of the current structure's grid cell and switches
        /// its state machine to UnitMoveState; a null entry is skipped and the scan rerun.
        /// </summary>
        private void SendUnitToWork()
        {
            if (_structures[_index] == null)
            {
                _index++;
                StartWork();
                return;
            }
            
            _unitEntity.ShowCurrentActionSprite(false);
            _unitEntity.Stats.Set(UnitStatProperties.IsResting, false);
            var cell = _commandStorage.Get<DefineGridCoordinatesCommand>().GridToWorldPosition(_structures[_index].GridPosition); 
            _unitEntity.Stats.Set(UnitStatProperties.UnitTarget, cell);
            _unitEntity.Stats.Get(UnitStatProperties.UnitSm).Value.Change<UnitMoveState>();
        }

        public void Dispose()
        {
            // Only detaches the tick handler; it does not release the unit or resume its schedule.
            _gameTimeEntity.Stats.Get(GameTimeStatProperties.GameTimeValue).OnValueChange -= OnTick;
        }
    }
}
