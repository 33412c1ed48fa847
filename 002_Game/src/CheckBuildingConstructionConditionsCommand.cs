/*
 * Decides where a building may be placed. The immediate check needs both the lock map and the
 * scene to allow the cell. The predicate factory picks a per-cell test by building id. Balancers
 * may go on a free cell, or on a matching conveyor or pipe with the same orientation. Other
 * buildings need a free cell, and also a lock-map pass when the flag is on.
 */
using System;
using UniRx;
using Services;
using UnityEngine;
using CommandService;
using EntityService;

namespace Game
{
    public class CheckBuildingConstructionConditionsCommand : Command
    {
        private readonly EntityStorage _entityStorage;
        /// <summary>
        /// Kept in step with StructureLockMapInUseFlag by the subscription in the constructor.
        /// </summary>
        private bool _useLockMap = false;

        public override string Id => "CheckBuildingConstructionConditionsCommand";

        public CheckBuildingConstructionConditionsCommand(EntityStorage entityStorage, IFlagsManager flags)
        {
            _entityStorage = entityStorage;
            flags.GetOrCreateFlagReactiveProperty<StructureLockMapInUseFlag>().Subscribe(x => _useLockMap = x);
        }

        //проверит, можно ли строить по всем ограничениям в текущий момент
        public bool IsConstructionAvailable(string buildingId, SceneLocationEntity scene, Vector2Int pos, CellSide orientation)
        {
            // The lock map is looked up on every call, not cached.
            var lockMap = _entityStorage.GetSingleByType<StructuresLockMapEntity>();
            return lockMap.IsStructureCellPositionAllowed(buildingId, orientation, pos) &&
                   scene.IsCellAvailableForBuilding(pos);
        }
        
        //случится, если начать строительство по тем или иным параметрам
        public Predicate<Vector2Int> GetCheckPredicate(string buildingId, SceneLocationEntity scene, CellSide orientation)
        {
            // Two-cell and three-cell balancers share one check. The lambdas capture scene and
            // orientation, so a returned predicate stays bound to these arguments.
            switch (buildingId)
            {
                case "two_cells_balancer":
                case "three_cells_balancer":
                    return pos => CheckBalancerPlacement(pos, scene, orientation);
                case "light_gas_balancer":
                    return pos => CheckLightGasBalancerPlacement(pos, scene, orientation);
                case "liquid_balancer":
                    return pos => CheckLiquidBalancerPlacement(pos, scene, orientation);
                case "heavy_gas_balancer":
                    return pos => CheckHeavyGasBalancerPlacement(pos, scene, orientation);
                default:
                    // _useLockMap is read when the predicate is built. A predicate created earlier
                    // does not change when the flag changes later.
                    if (_useLockMap)
                    {
                        var lockMap = _entityStorage.GetSingleByType<StructuresLockMapEntity>();

                        // With the lock map active, a cell must also be free, as in
                        // IsConstructionAvailable.
                        return pos => lockMap.IsStructureCellPositionAllowed(buildingId, orientation, pos) &&
                               scene.IsCellAvailableForBuilding(pos);
                    }
                    // The method group checks only whether the scene cell is free, and the lock
                    // map is ignored.
                    return scene.IsCellAvailableForBuilding;
            }
        }

        /// <summary>
        /// A free cell passes. An occupied cell passes only if it holds a conveyor with the same
        /// orientation, so a conveyor facing another side is rejected. Balancer checks do not
        /// consult the lock map.
        /// </summary>
        private bool CheckBalancerPlacement(Vector2Int pos, SceneLocationEntity scene, CellSide orientation)
        {
            if (!scene.OccupiedCells.TryGetValue(pos, out var occupant))
                return true;

            return StructureHelper.IsConveyor(occupant.ModelId) && occupant.Orientation == orientation;
        }
        /// <summary>
        /// Same rule as the balancer check, but the occupant must be the matching pipe model. Each
        /// gas and liquid balancer has its own pipe id.
        /// </summary>
        private bool CheckLightGasBalancerPlacement(Vector2Int pos, SceneLocationEntity scene, CellSide orientation)
        {
            if (!scene.OccupiedCells.TryGetValue(pos, out var occupant))
                return true;

            return occupant.ModelId == "light_gas_pipe" && occupant.Orientation == orientation;
        }
        
        private bool CheckHeavyGasBalancerPlacement(Vector2Int pos, SceneLocationEntity scene, CellSide orientation)
        {
            if (!scene.OccupiedCells.TryGetValue(pos, out var occupant))
                return true;

            return occupant.ModelId == "heavy_gas_pipe" && occupant.Orientation == orientation;
        }
        
        private bool CheckLiquidBalancerPlacement(Vector2Int pos, SceneLocationEntity scene, CellSide orientation)
        {
            if (!scene.OccupiedCells.TryGetValue(pos, out var occupant))
                return true;

            return occupant.ModelId == "liquid_pipe" && occupant.Orientation == orientation;
        }
    }
}
