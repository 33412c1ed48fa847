/*
 * Ordered list of connection ids forming one chain. Start and end read the first and last ids, and
 * both fall back to -1 when the chain is empty.
 */
using System;
using System.Collections.Generic;

namespace Game
{
    public class TransportationChain : IDisposable
    {
        public readonly List<int> Connections = new List<int>();
        public int Length => Connections.Count;

        public int StartConnectionId => Connections.Count == 0 ? -1 : Connections[0];
        public int EndConnectionId => Connections.Count == 0 ? -1 : Connections[Connections.Count - 1];

        public void Dispose()
        {
            Connections.Clear();
        }
    }
}
