/*
 * A scene entity placed on the grid with a size, an orientation and a view. It converts local cell
 * offsets and local sides into world ones using its orientation, and it disposes its view and
 * reposition command along with itself.
 */
using System;
using Core;
using UnityEngine;
using UniRx;

namespace Game
{
    public class StructureEntity : SceneEntity, ICellOccupant, IDisposable
    {
        public string ModelId { get; set; }
        public IStructureView StructureView;
        public readonly ReactiveProperty<ModularStructureStateId> StructureState = new ReactiveProperty<ModularStructureStateId>();
        public ReactiveCommand OnStructureRepositionedCommand;

        public bool IsChained;

        /// <summary>
        /// The zero cell is the entity's grid position, which is the anchor for local offsets.
        /// </summary>
        public Vector2Int ZeroCellPos => GridPosition;
        public Vector2Int Size { get; set; }

        public CellSide Orientation { get; set; }
        public virtual bool IsConstructed => true;
        public bool CanBeDestroyed { get; set; }

        public StructureEntity(string guid) : base(guid)
        {
        }

        public Vector2Int LocalToWorldGridPos(Vector2Int localGridPos)
        {
            // Local x and y step along the orientation's axes, so local (1,2) adds one x-axis step
            // and two y-axis steps to GridPosition.
            return GridPosition + (localGridPos.x * Orientation.GetXOrth()) + (localGridPos.y * Orientation.GetYOrth());
        }

        public CellSide LocalToWorldOrientation(CellSide localOrientation)
        {
            // The integer value of the local side is used as the rotation count applied to this
            // orientation.
            return Orientation.Rotate((int)localOrientation);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The null checks allow disposing an entity whose view or command was never set.
            StructureView?.Dispose();
            OnStructureRepositionedCommand?.Dispose();
        }
    }
}
