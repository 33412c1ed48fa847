/*
 * Holds a chosen structure's id and size, the cells it would occupy, and one availability flag
 * derived from those cells; each call to OnOccupationCellsChanged republishes both.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Game
{
    public class SelectedBuildingOption : IDisposable
    {
        public readonly string BuildingId;
        public readonly Vector2Int BuildingSize;
        public readonly ReactiveCollection<CellData> OccupiedCellsProperty;
        public IReadOnlyReactiveProperty<bool> IsBuildingAvailableProperty => _buildingAvailableProperty;

        private readonly BoolReactiveProperty _buildingAvailableProperty;

        public SelectedBuildingOption(StructureModel model)
        {
            BuildingId = model.Id;
            BuildingSize = model.Size;
            OccupiedCellsProperty = new ReactiveCollection<CellData>();
            _buildingAvailableProperty = new BoolReactiveProperty();
        }

        /// <summary>
        /// Rebuilds the collection, so subscribers see a Clear and then one Add per cell.
        /// Availability is the AND over all cells, and an empty list gives true. For example, three
        /// cells with one unavailable give false.
        /// </summary>
        public void OnOccupationCellsChanged(IList<CellData> cellData)
        {
            var isAvailable = true;

            OccupiedCellsProperty.Clear();

            foreach (var cell in cellData)
            {
                isAvailable &= cell.IsBuildingAvailable;

                OccupiedCellsProperty.Add(cell);
            }

            _buildingAvailableProperty.Value = isAvailable;
        }

        /// <summary>
        /// Disposes both reactive members; do not call OnOccupationCellsChanged afterwards.
        /// </summary>
        public void Dispose()
        {
            OccupiedCellsProperty.Dispose();
            _buildingAvailableProperty.Dispose();
        }
    }
}
