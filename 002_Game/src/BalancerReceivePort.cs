/*
 * Input side of a balancer track. It holds no crates itself and hands each offered crate to the
 * balancer's round-robin placement, so the crate may land on any track, not only the one this port
 * sits on.
 */
using UnityEngine;

namespace Game
{
    public class BalancerReceivePort : IReceivingPort
    {
        public PortType PortType => _portConfig.PortType;

        protected readonly BalancerEntity Balancer;
        protected readonly PortPosition Position;

        private readonly PortTransportationConfig _portConfig;
        private readonly ConveyorBeltEntity _track;

        public BalancerReceivePort(BalancerEntity balancer, ConveyorBeltEntity track, PortPosition localPos, PortTransportationConfig transportationConfig)
        {
            Balancer = balancer;
            Position = localPos;
            _portConfig = transportationConfig;
            _track = track;
        }

        public Vector2Int WorldGridPos => Balancer.Structure.LocalToWorldGridPos(Position.GridPos);
        /// <summary>
        /// Faces opposite the configured side, converted to world orientation; the end-port
        /// subclass overrides this to keep the configured side.
        /// </summary>
        public virtual CellSide CellSide => Balancer.Structure.LocalToWorldOrientation(Position.CellSide.ToOpposite());
        public PortTransportationConfig TransportationConfig => _portConfig;
        /// <summary>
        /// A constant, regardless of track contents, so a sender's free-length check always passes
        /// and whether the crate fits is decided by TryAddItem.
        /// </summary>
        public float MaxOverlayPosition => 2f;
        public bool IsEndPoint => true;

        public void Dispose() {}

        public void ReceivingTick(float dt) {}

        public virtual bool TryAddItem(TransportingResourceEntity item, float initPos = 0f) => Balancer.TryReceiveItem(item, initPos);

        /// <summary>
        /// A balancer has no single exit to report.
        /// </summary>
        public bool TryGetExitPort(out ISendingPort exitPort)
        {
            exitPort = null;
            return false;
        }

        public bool TryGetMainTransferResource(out string resourceId)
        {
            resourceId = null;
            return false;
        }
    }
}
