/*
 * Registry of which unit is doing urgent construction or repair on which structure, with one
 * UnitUrgentWorkSystem per unit created on first use. SetUrgentWork picks a target from the
 * request and moves the unit off any other structure. It displaces a different unit already on the
 * target, records the pairing, pauses the unit's schedule and starts its urgent system on the
 * whole list. UnitUrgentWorkSystem.StopWork calls ReleaseWorker back to drop the pairing, and the
 * query methods read the same map.
 */
using System;
using System.Collections.Generic;
using Game.Units;
using EntityService;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Systems
{
    public class UrgentWorkEntity : IEntity, IDisposable
    {
        private readonly IInstantiator _instantiator;
        public string Guid => "UrgentWorkEntity";
        /// <summary>
        /// SetUrgentWork removes a unit's previous key before adding a new one, so through it each
        /// unit holds one key at a time.
        /// </summary>
        public Dictionary<StructureEntity, UnitEntity> WorkingUnits = new Dictionary<StructureEntity, UnitEntity>();
        /// <summary>
        /// Systems are kept after a run ends and reused for later requests by the same unit.
        /// </summary>
        public Dictionary<UnitEntity, UnitUrgentWorkSystem> UrgentWorkSystems = new Dictionary<UnitEntity, UnitUrgentWorkSystem>();

        public UrgentWorkEntity(IInstantiator instantiator)
        {
            _instantiator = instantiator;
        }

        public void SetUrgentWork(UrgentWorkData urgentWorkData)
        {
            // A unit in a briefing is not given urgent work.
            if (urgentWorkData.CurrentUnit.Stats.Get(UnitStatProperties.UnitHasBriefing).Value)
            {
                return;
            }

            // The target is the last listed structure in Constructing or Repairing, or the first
            // one if none is. Example: for [A, B, C] with A and C constructing, C is chosen.
            var targetStructure = urgentWorkData.Structures[0];
            foreach (var structure in urgentWorkData.Structures)
            {
                var modularStructure =  structure as ModularStructure;
                var controllerModule = modularStructure.Modules[StructureModuleType.Controller] as StatesModule;
                if (controllerModule?.StateProperty.Value == ModularStructureStateId.Constructing ||
                    controllerModule?.StateProperty.Value == ModularStructureStateId.Repairing)
                {
                    targetStructure = structure;
                }
            }
            

            var currentUnit = urgentWorkData.CurrentUnit;

            // --- УДАЛЯЕМ ЮНИТА ИЗ ПРЕДЫДУЩЕЙ СТРУКТУРЫ ---
            var previousStructure = GetStructureByUnit(currentUnit);
            // Only a move to a different structure stops the unit's current run; a repeat request
            // for the same target falls through to the check below and returns.
            if (previousStructure != null && !Equals(previousStructure, targetStructure))
            {
                WorkingUnits.Remove(previousStructure);
                UrgentWorkSystems[currentUnit].StopWork();
                MessageBroker.Default.Publish(new ResumeScheduleWork { UnitEntity = currentUnit });
                Debug.Log("UrgentWorkEntity: unit is already running on another structure, remove it from that structure and resume schedule work");
            }
            
            if (WorkingUnits.TryGetValue(targetStructure, out var worker))
            {
                if (worker == currentUnit)
                {
                    Debug.Log("UrgentWorkEntity: current unit is already working on the target structure");
                    return;
                }

                // A different unit on the target is stopped and sent back to its schedule before
                // this unit takes over.
                UrgentWorkSystems[worker].StopWork();
                WorkingUnits.Remove(targetStructure);
                MessageBroker.Default.Publish(new ResumeScheduleWork { UnitEntity = worker });
                Debug.Log("Release prev worker " + worker);
            }

            if (!UrgentWorkSystems.TryGetValue(currentUnit, out var urgentWorkSystem))
            {
                // Created through the injector so its dependencies are supplied; AssignUnit has to
                // follow before SetWork.
                urgentWorkSystem =  _instantiator.Instantiate<UnitUrgentWorkSystem>();
                urgentWorkSystem.AssignUnit(currentUnit);
                UrgentWorkSystems[currentUnit] = urgentWorkSystem;
            }

            WorkingUnits[targetStructure] = currentUnit;
            // The schedule is paused before the urgent run starts; the run's StopWork publishes
            // ResumeScheduleWork when it ends.
            MessageBroker.Default.Publish(new StopScheduleWork { UnitEntity = currentUnit });
            // The full list is passed, so the unit's system scans every structure, not only the
            // chosen target.
            urgentWorkSystem.SetWork(urgentWorkData.Structures);
            Debug.Log("Assign current unit to structurer");
        }

        public void ReleaseWorker(UnitEntity unitEntity)
        {
            foreach (var kvp in WorkingUnits)
            {
                if (kvp.Value == unitEntity)
                {
                    // Breaks right after removing, because changing a Dictionary during foreach
                    // invalidates the enumerator.
                    WorkingUnits.Remove(kvp.Key);
                    break;
                }
            }
        }

        /// <summary>
        /// False when the structure has no entry or its entry holds null.
        /// </summary>
        public bool IsStructureHaveAssignedWorker(StructureEntity structure)
        {
            if (!WorkingUnits.TryGetValue(structure, out var worker))
                return false;

            return worker != null;
        }
        
        public bool IsWorkerAssignedToAnyOfStructures(List<StructureEntity> structures)
        {
            // Проверяем каждую структуру из списка
            foreach (var structure in structures)
            {
                // Если структуру нет в словаре или там пустая ссылка → пропускаем
                if (!WorkingUnits.TryGetValue(structure, out var worker))
                    continue;

                // Если назначен живой юнит → возвращаем true
                if (worker != null)
                    return true;
            }

            return false;
        }
        
        // Возвращает структуру, на которой работает конкретный юнит
        public StructureEntity GetStructureByUnit(UnitEntity unit)
        {
            // Linear scan that returns the first structure mapped to the unit, or null.
            foreach (var kvp in WorkingUnits)
            {
                if (kvp.Value == unit)
                    return kvp.Key;
            }

            return null;
        }


        public void Dispose()
        {
            // Disposing each unit system detaches its tick handler before the maps are emptied.
            foreach (var system in UrgentWorkSystems)
            {
                system.Value.Dispose();
            }
            
            UrgentWorkSystems.Clear();
            WorkingUnits.Clear();
        }
    }
}
