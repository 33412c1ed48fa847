/*
 * Pushes resources out of a structure's output storage to the connected receiver, at most one
 * crate per tick. A tick acts only when the receiver reports at least 0.5 free length and a
 * resource matching the port filter can be reserved. The reserved portion becomes a crate, and the
 * reservation is confirmed if the receiver accepts the crate. If the receiver refuses, the crate
 * is disposed and the reservation cancelled.
 */
using Game.Systems;
using UniRx;
using UnityEngine;

namespace Game
{
    public class SendingPortEntity : StructurePortEntity, ISendingPort
    {
        public bool IsStartPoint => true;
        private IStorage OutputStorage => Structure.OutputStorage;

        private readonly TransportingResourcesBuilder _cratesBuilder;

        private IReceivingPort _receiver;
        private bool _receiverConnected = false;

        public SendingPortEntity(TransportingResourcesBuilder cratesBuilder, TransportingStructure structure, PortConfig portConfig) : base(structure, portConfig)
        {
            _cratesBuilder = cratesBuilder;
        }

        public void OnConnectedPortChanged(IReceivingPort receivingPort)
        {
            _receiver = receivingPort;
            _receiverConnected = _receiver != null;
        }

        public void SendingTick(float dt)
        {
            // The free-length check runs first, so no reservation or crate is made when the
            // receiver has little room.
            if (_receiverConnected
                && _receiver.MaxOverlayPosition >= 0.5f
                && OutputStorage.TryReserveAnyResourceForSending(PortConfig.ResourcesFilter, out ReservedResourcesPortion reservedPortion))
            {
                TransportingResourceEntity crate = _cratesBuilder.Build(reservedPortion.ResourcePortion);
                if (_receiver.TryAddItem(crate))
                {
                    OutputStorage.OnReservedPortionGet(reservedPortion.Ticket);
                }
                else
                {
                    crate.Dispose();
                    OutputStorage.OnReservedPortionCancelled(reservedPortion.Ticket);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
