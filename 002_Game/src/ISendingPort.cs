/*
 * Contract for anything that emits crates from a grid cell side. OnConnectedPortChanged sets the
 * downstream receiver, which the implementations here treat as disconnected when it is null, and
 * SendingTick pushes items.
 */
using System;
using UniRx;
using UnityEngine;

namespace Game
{
    public interface ISendingPort : IConnectionPort, IDisposable
    {
        public bool IsStartPoint { get; }
        public Vector2Int WorldGridPos { get; }
        public CellSide CellSide { get; }
        public PortType PortType { get; }
        public PortPosition PortPosition => new PortPosition()
        {
            CellSide = CellSide,
            GridPos = WorldGridPos
        };
        void SendingTick(float dt);
        void OnConnectedPortChanged(IReceivingPort receivingPort);
    }
}
