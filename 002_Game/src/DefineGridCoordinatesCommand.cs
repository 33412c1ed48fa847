/*
 * Converts between world space and the scene's cell grid, and projects structure footprints onto
 * it. Cells count from the scene's GridStartPosition: grid x follows world x and grid y follows
 * world z, each scaled by CellSize. World height is always set to 0. Orientation is applied
 * through the CellSide X and Y orthogonal vectors, so footprints and view centres turn with the
 * structure. Placement, positioning and frame-marking commands all rely on these helpers.
 */
using System.Collections.Generic;
using CommandService;
using EntityService;
using ModelService;
using UnityEngine;

namespace Game
{
    public class DefineGridCoordinatesCommand : Command
    {
        public override string Id => "DefineGridCoordinatesCommand";
        
        private readonly IItemModelStorage<StructureModel> _structureModels;
        private readonly EntityStorage _entityStorage;

        public DefineGridCoordinatesCommand(IModelStorage modelStorage, EntityStorage entityStorage)
        {
            _structureModels = modelStorage.GetStorage<StructureModel>();
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// The int casts truncate toward zero. For example, an x offset of 5 with cell width 2
        /// gives column 2, and an offset of -1 gives column 0.
        /// </summary>
        public Vector2Int WorldToGridPosition(in SceneLocationEntity scene, Vector3 position)
        {
            Vector3 virtualOrigin = position - scene.GridStartPosition;
            virtualOrigin.y = 0;
            
            Vector2 cellSize = scene.CellSize;
            return new Vector2Int((int)(virtualOrigin.x / cellSize.x), (int)(virtualOrigin.z / cellSize.y));
        }
        
        public Vector3 GridToWorldPosition(in SceneLocationEntity scene, Vector2 cellPos, bool center = false)
        {
            Vector3 startPos = scene.GridStartPosition;
            Vector2 cellSize = scene.CellSize;
            
            // With center set, half a cell is added on both axes. For example, start (10,0,0),
            // cell size (2,3), cell (1,2) and center give (13,0,7.5).
            Vector2 centerOffset = center ? cellSize * 0.5f * Vector2.one: Vector2.zero;
            return new Vector3(
                startPos.x + cellSize.x * cellPos.x + centerOffset.x,
                0,
                startPos.z + cellSize.y * cellPos.y + centerOffset.y);
        }
        
        /// <summary>
        /// Fetches the single registered SceneLocationEntity on each call, then defers to the
        /// overload above.
        /// </summary>
        public Vector3 GridToWorldPosition(Vector2 cellPos, bool center = false)
        {
            var sceneEntity = _entityStorage.GetSingleByType<SceneLocationEntity>();
            return GridToWorldPosition(sceneEntity, cellPos, center);
        }

        public IList<Vector2Int> ProjectStructureOccupationMask(ICellOccupant occupant) => ProjectStructureOccupationMask(occupant.ModelId, occupant.ZeroCellPos, occupant.Orientation);
        
        /// <summary>
        /// Lists size.x times size.y cells: i steps along xOrth in the outer loop and j along yOrth
        /// in the inner one, so zeroCellPos is always first. For example, size (2,1), zero (5,5)
        /// and xOrth (1,0) give (5,5),(6,5). If xOrth is (-1,0), the footprint extends the other
        /// way from the zero cell.
        /// </summary>
        public IList<Vector2Int> ProjectStructureOccupationMask(string structureId, Vector2Int zeroCellPos, CellSide orientation)
        {
            var structureModelSize = _structureModels.Get(structureId).Size;
            var result = new Vector2Int[structureModelSize.x * structureModelSize.y];
            int size = 0;
            
            var xOrth = orientation.GetXOrth();
            var yOrth = orientation.GetYOrth();

            for (int i = 0; i < structureModelSize.x; i++)
            {
                for (int j = 0; j < structureModelSize.y; j++)
                {
                    result[size++] = zeroCellPos + i * xOrth + j * yOrth;
                }
            }
            return result;
        }

        public Vector3 CalculateStructureViewCenter(string structureId, CellSide orientation,
            SceneLocationEntity scene, Vector2Int gridZeroPos)
        {
            var structureModelSize = _structureModels.Get(structureId).Size;
            return CalculateStructureViewCenter(structureModelSize, scene, gridZeroPos, orientation);
        }
        
        /// <summary>
        /// Moves (size-1)/2 cells along each orientation axis from the zero cell, then takes that
        /// point's cell centre. For example, size (3,2), zero (0,0), xOrth (1,0) and yOrth (0,1)
        /// give grid point (1,0.5), the middle of the 3 by 2 block.
        /// </summary>
        public Vector3 CalculateStructureViewCenter(Vector2Int size, SceneLocationEntity scene, Vector2Int zeroPos, CellSide orientation)
        {
            Vector2 gridCenter = zeroPos + (size.x * 0.5f - 0.5f) * (Vector2)orientation.GetXOrth() +
                                 (size.y * 0.5f - 0.5f) * (Vector2)orientation.GetYOrth();
            return GridToWorldPosition(in scene, gridCenter, true);
        }
        
        /// <summary>
        /// Local positions are measured from the host's GridPosition along its rotated axes, and
        /// the result is a cell centre.
        /// </summary>
        public Vector3 LocalGridToWorldPosition(StructureEntity hostingStructure, Vector2Int localPosition)
        {
            var orientation = hostingStructure.Orientation;
            return GridToWorldPosition(hostingStructure.GridPosition + localPosition.x *  orientation.GetXOrth() + localPosition.y * orientation.GetYOrth(), center: true);
        }
    }
}
