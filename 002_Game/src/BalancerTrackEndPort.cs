/*
 * Exit of one balancer track: the track delivers its front crate here, and the port passes it to
 * the connected receiver. When that receiver is missing or refuses, it asks the balancer to route
 * the crate through another exit.
 */
using UniRx;
using UnityEngine;

namespace Game
{
    public class BalancerTrackEndPort : BalancerReceivePort, ISendingPort
    {
        public IItemReceiver Receiver { get; private set; }
        public override CellSide CellSide => Balancer.Structure.LocalToWorldOrientation(Position.CellSide);
        public bool ReceiverConnected { get; private set; } = false;

        /// <summary>
        /// Position of this port's track in the balancer, used as the starting point when searching
        /// the other exits.
        /// </summary>
        private readonly int _trackIndex;

        public BalancerTrackEndPort(
            int trackIndex,
            BalancerEntity balancer,
            ConveyorBeltEntity track,
            PortPosition position,
            PortTransportationConfig transportationConfig) : base(balancer, track, position, transportationConfig)
        {
            _trackIndex = trackIndex;
        }

        public bool IsStartPoint => true;

        public void OnConnectedPortChanged(IReceivingPort receivingPort)
        {
            Receiver = receivingPort;
            ReceiverConnected = Receiver != null;
        }

        public void SendingTick(float dt) { }

        public override bool TryAddItem(TransportingResourceEntity item, float initPos = 0f)
        {
            if (ReceiverConnected && Receiver.TryAddItem(item, initPos))
            {
                return true;
            }

            // A false result here leaves the crate at the end of its track until a later tick.
            return Balancer.TrySendToOtherExit(item, initPos, _trackIndex);
        }
    }
}
