/*
 * A belt whose output side can turn one step right or left from the structure's facing, chosen by
 * ConveyorRotation. Its input side keeps the base rule of facing opposite the structure.
 */
using UnityEngine;

namespace Game
{
    public class ConveyorBeltEntity : ConveyorBase
    {
        public ConveyorRotation ConveyorRotation;

        public ConveyorBeltEntity(TransportingStructure structure, PortConfig config, bool hideItems = false) : base(structure, config, hideItems) { }
        protected override CellSide SendingPortOrientation
        {
            get
            {
                switch (ConveyorRotation)
                {
                    case ConveyorRotation.RotationRight:
                        return Structure.Orientation.Rotate(1);
                    case ConveyorRotation.RotationLeft:
                        return Structure.Orientation.Rotate(-1);
                    default:
                        return Structure.Orientation;
                }
            }
        }
    }
}
