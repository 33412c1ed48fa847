/*
 * Immutable model read from a dictionary record: an Id and a list of fixed structure positions,
 * each built from the same index of three parallel arrays of grid positions, orientation names and
 * prebuilt flags.
 */
using System.Collections;
using Core;
using ModelService;

namespace Game
{
    public readonly struct StructureLockMapModel : IItemModel
    {
        private readonly string _id;
        public string Id => _id;
        
        public readonly FixedStructurePosition[] FixedPositions;

        public StructureLockMapModel(IDictionary ht) {
            ht.TryGetValue("Id", out _id);
            ht.TryGetArray("PositionsList", out UnityEngine.Vector2Int[] positions);
            ht.TryGetArray("OrientationsList", out string[] orientations);
            ht.TryGetArray("IsPrebuildedList", out bool[] prebuilds);
            // The count comes from the positions array alone; the orientation and prebuilt arrays
            // are indexed with it, so each must be at least as long.
            var positionsCount = positions.Length;
            FixedPositions = new FixedStructurePosition[positionsCount];
            CellSide orientation = default;
            for (int i = 0; i < positionsCount; i++) {
                // An orientation name that fails to parse falls back to CellSide.Forward for that
                // entry.
                if (!orientations[i].TryParseEnum(ref orientation)) orientation = CellSide.Forward;
                FixedPositions[i] = new FixedStructurePosition {
                    GridPos = positions[i],
                    Orientation = orientation,
                    IsPrebuilded = prebuilds[i]
                };
            }
        }
    }
}
