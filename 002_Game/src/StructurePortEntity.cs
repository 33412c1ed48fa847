/*
 * Shared base for ports mounted on a structure. It converts the port's local position and side
 * from its config into world terms through the owning structure.
 */
using UnityEngine;

namespace Game
{
    public abstract class StructurePortEntity
    {
        protected readonly TransportingStructure Structure;
        protected readonly PortConfig PortConfig;
        public Vector2Int WorldGridPos => Structure.LocalToWorldGridPos(PortConfig.Position.GridPos);
        public PortTransportationConfig TransportationConfig => PortConfig.TransportationConfig;
        public CellSide CellSide => Structure.LocalToWorldOrientation(PortConfig.Position.CellSide);
        public PortType PortType => PortConfig.TransportationConfig.PortType;

        public StructurePortEntity(TransportingStructure structure, PortConfig portConfig)
        {
            Structure = structure;
            PortConfig = portConfig;
        }

        public bool TryGetMainTransferResource(out string resourceId)
        {
            // Only an inclusive filter with at least one type names a main resource, the first
            // element of its mask. Exclusive filters, and empty inclusive ones such as None,
            // report none.
            if (PortConfig.ResourcesFilter is InclusiveResourceFilter inclusiveFilter)
            {
                string[] resourcesMask = inclusiveFilter.GetResourcesMask();
                if (resourcesMask.Length > 0)
                {
                    resourceId = resourcesMask[0];
                    return true;
                }
            }

            resourceId = null;
            return false;
        }
    }
}
