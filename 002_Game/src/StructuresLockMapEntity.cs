/*
 * Builds a grid map of cells reserved for particular structures at fixed positions and answers
 * whether a structure may be placed on a given cell. Each reserved cell stores the structure id
 * and orientation allowed there. Connector structures may use only unreserved cells, and every
 * other structure may use only cells reserved for it with the same orientation. While this entity
 * is alive it holds a lock-map-in-use flag, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using EntityService;
using ModelService;
using Services;
using UnityEngine;

namespace Game
{
    public class StructuresLockMapEntity : IEntity, IDisposable
    {
        /// <summary>
        /// The guid is the type name, so it is the same for every instance.
        /// </summary>
        public string Guid => nameof(StructuresLockMapEntity);

        private readonly Dictionary<Vector2Int, StructureAllowedPosition> _map = new();

        private readonly IFlagsManager _flags;

        private readonly IItemModelStorage<StructureModel> _structureModels;
        private Guid _lockMapFlag;
        private IDisposable _interactor;

        public StructuresLockMapEntity(IModelStorage modelStorage, IFlagsManager flags)
        {
            _structureModels = modelStorage.GetStorage<StructureModel>();
            var lockMaps = modelStorage.GetAllItems<StructureLockMapModel>();

            foreach (var model in lockMaps)
            {
                // Each lock map's id doubles as a structure model id, and that model's size gives
                // the footprint.
                var baseSize = _structureModels.Get(model.Id).Size;
                foreach (var fixedPosition in model.FixedPositions)
                {
                    var xOrth = fixedPosition.Orientation.GetXOrth();
                    var yOrth = fixedPosition.Orientation.GetYOrth();
                    var allowedPosition = new StructureAllowedPosition(model.Id, fixedPosition.Orientation);
                    for (int x = 0; x < baseSize.x; x++)
                    {
                        for (int y = 0; y < baseSize.y; y++)
                        {
                            // For example, a size of (2,1) at GridPos (5,5) fills (5,5) and (5,5)
                            // plus one xOrth step.
                            var worldGridPos = fixedPosition.GridPos + (x * xOrth) + (y * yOrth);
                            // Where footprints overlap, the entry written last is kept.
                            _map[worldGridPos] = allowedPosition;
                        }
                    }
                }
            }

            _flags = flags;
            // The returned guid is stored so this exact flag can be removed on Dispose.
            _lockMapFlag = _flags.AddFlag<StructureLockMapInUseFlag>();
        }

        public void Dispose()
        {
            _map.Clear();
            _flags.RemoveFlag<StructureLockMapInUseFlag>(_lockMapFlag);
        }

        public bool IsStructureCellPositionAllowed(string structureId, CellSide orientation, Vector2Int worldGridPos)
        {
            if (StructureHelper.TryGetStructureConnectorType(structureId, out _))
            {
                return !_map.ContainsKey(worldGridPos);
            }

            // A non-connector on an unreserved cell gets false, as does one whose id or
            // orientation differs from the reservation.
            return _map.TryGetValue(worldGridPos, out var allowedPosition) && allowedPosition.StructureId == structureId && allowedPosition.Orientation == orientation;
        }

        private class StructureAllowedPosition
        {
            public readonly string StructureId;
            public readonly CellSide Orientation;

            public StructureAllowedPosition(string id, CellSide orientation)
            {
                StructureId = id;
                Orientation = orientation;
            }
        }
    }
}
