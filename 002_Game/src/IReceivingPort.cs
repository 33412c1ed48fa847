/*
 * Contract for anything that accepts crates on a grid cell side. The default PortPosition bundles
 * the world cell and side, and TryGetExitPort reports where received items leave, if anywhere.
 */
using System;
using UniRx;
using UnityEngine;

namespace Game
{
    public interface IReceivingPort : IConnectionPort, IItemReceiver, IDisposable
    {
        public Vector2Int WorldGridPos { get; }
        public CellSide CellSide { get; }
        public PortType PortType { get; }
        public PortPosition PortPosition => new PortPosition()
        {
            CellSide = CellSide,
            GridPos = WorldGridPos
        };
        void ReceivingTick(float dt);
        bool TryGetExitPort(out ISendingPort exitPort);
    }
}
