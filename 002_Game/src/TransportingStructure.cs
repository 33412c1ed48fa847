/*
 * A structure with input and output storages plus the ports that move items in and out of it. It
 * owns those ports: Dispose runs the base disposal, disposes the transport-list handle, then
 * disposes and clears both port lists.
 */
using Game.Systems;
using System;
using System.Collections.Generic;

namespace Game
{
    public class TransportingStructure : StructureEntity
    {
        public IStorage InputStorage;
        public IStorage OutputStorage;
        public IDisposable TransportationSubscription;
        public readonly List<IReceivingPort> InputPorts = new List<IReceivingPort>();
        public readonly List<ISendingPort> OutputPorts = new List<ISendingPort>();

        public TransportingStructure(string guid) : base(guid) { }

        public override void Dispose()
        {
            base.Dispose();
            TransportationSubscription?.Dispose();
            foreach (IReceivingPort inputPort in InputPorts) inputPort.Dispose();
            InputPorts.Clear();
            foreach (ISendingPort port in OutputPorts) port.Dispose();
            OutputPorts.Clear();
        }
    }
}
