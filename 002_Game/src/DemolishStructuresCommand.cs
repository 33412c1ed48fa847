/*
 * Removes destructible occupants from the scene's occupied-cell map, either over a rectangle or in
 * a single cell. Each removal clears the occupant's occupation, disposes it and publishes a
 * DemolishStructureMessage with the occupant cast to StructureEntity. Occupants whose
 * CanBeDestroyed is false are skipped.
 */
using CommandService;
using EntityService;
using UniRx;
using UnityEngine;

namespace Game
{
    public class DemolishStructuresCommand : Command
    {
        public override string Id => "DemolishStructuresCommand";
        private readonly EntityStorage _entityStorage;
        
        public DemolishStructuresCommand(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// The corners may come in any order; each axis is sorted and both ends are inclusive. For
        /// example, (3,1) and (1,2) cover x 1 to 3 and y 1 to 2, six cells.
        /// </summary>
        public void ClearZone(Vector2Int startCorner, Vector2Int endCorner)
        {
            int xStart, xEnd, yStart, yEnd;
            if (startCorner.x > endCorner.x)
            {
                xStart = endCorner.x;
                xEnd = startCorner.x;
            }
            else
            {
                xStart = startCorner.x;
                xEnd = endCorner.x;
            }
            
            if (startCorner.y > endCorner.y)
            {
                yStart = endCorner.y;
                yEnd = startCorner.y;
            }
            else
            {
                yStart = startCorner.y;
                yEnd = endCorner.y;
            }

            var sceneEntity = _entityStorage.GetSingleByType<SceneLocationEntity>();
            
            for (int i = xStart; i < xEnd + 1; i++)
            {
                for (int j = yStart; j < yEnd + 1; j++)
                {
                    // Cells without an entry in OccupiedCells are passed over.
                    if (sceneEntity.OccupiedCells.TryGetValue(new Vector2Int(i, j), out var occupant))
                    {
                        if (!occupant.CanBeDestroyed)
                            continue;
                        
                        // Occupation is cleared before Dispose, and the message is published only
                        // after both.
                        sceneEntity.ClearOccupation(occupant);
                        
                        occupant.Dispose();
                        
                        MessageBroker.Default.Publish(new DemolishStructureMessage
                        {
                            StructureEntity = occupant as StructureEntity
                        });
                    }
                }
            }
        }
        
        /// <summary>
        /// Does the same as one pass of the ClearZone loop. CreateStructureCommand calls it for
        /// each occupied cell of a new footprint.
        /// </summary>
        public void ClearCell(Vector2Int cell)
        {
            var sceneEntity = _entityStorage.GetSingleByType<SceneLocationEntity>();
            
            if (sceneEntity.OccupiedCells.TryGetValue(cell, out var occupant))
            {
                if (!occupant.CanBeDestroyed)
                    return;
                        
                sceneEntity.ClearOccupation(occupant);
                occupant.Dispose();
                        
                MessageBroker.Default.Publish(new DemolishStructureMessage
                {
                    StructureEntity = occupant as StructureEntity
                });
            }
        }
    }
}
