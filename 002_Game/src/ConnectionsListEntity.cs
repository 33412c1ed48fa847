/*
 * Keeps every port-to-port connection under an integer id, with two reverse indexes that map a
 * receiving or sending port to the id of its latest connection. AddConnection hands out increasing
 * ids, fills all three dictionaries and fires OnConnectionAdded. RemoveConnection clears the id
 * and its index entries, tells the sending port its partner is gone and fires OnConnectionRemoved.
 * Lookups by port go through the index first and then the id table, so both must agree for a port
 * lookup to succeed. Dispose ends both event streams and empties all tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntityService;
using Game.Utils;
using UniRx;

namespace Game
{
    public class ConnectionsListEntity : IEntity, IEnumerable<KeyValuePair<int, ConnectionData>>
    {
        public ReactiveCommand<int> OnConnectionAdded = new ReactiveCommand<int>();
        public ReactiveCommand<int> OnConnectionRemoved = new ReactiveCommand<int>();

        /// <summary>
        /// Reverse indexes from port to id. A port holds at most one entry, so connecting it again
        /// overwrites the id it points to.
        /// </summary>
        private readonly Dictionary<IReceivingPort, int> _connectionsByInput = new Dictionary<IReceivingPort, int>();
        private readonly Dictionary<ISendingPort, int> _connectionsByOutput = new Dictionary<ISendingPort, int>();
        private readonly Dictionary<int, ConnectionData> _connections = new Dictionary<int, ConnectionData>();

        /// <summary>
        /// Ids only grow and are never reused, so a removed id cannot come back: adds give 0, 1 and
        /// 2, and after removing 1 the next add still gets 3.
        /// </summary>
        private int _nextConnectionId = 0;
        
        public string Guid => nameof(ConnectionsListEntity);
        
        /// <summary> Iterates through all connections </summary>
        public IEnumerator<KeyValuePair<int, ConnectionData>> GetEnumerator() => _connections.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _connections.GetEnumerator();

        /// <summary> Gets connection by its Id </summary>
        public ConnectionData this[int connectionId] => _connections[connectionId];

        public void AddConnection(IReceivingPort inputPort, ISendingPort outputPort)
        {
            var connectionId = _nextConnectionId++;
            var connection = new ConnectionData()
            {
                ID = connectionId, ReceivingPort = inputPort, SendingPort = outputPort
            };
            // These assignments overwrite rather than add, so a port that is already indexed
            // silently moves to the new id while its older connection stays in _connections.
            _connections[connectionId] = connection;
            _connectionsByInput[inputPort] = connectionId;
            _connectionsByOutput[outputPort] = connectionId;
 
            OnConnectionAdded.Execute(connectionId);
        }
        public bool TryGetConnection(IReceivingPort inputPort, out ConnectionData connection)
        {
            if (_connectionsByInput.TryGetValue(inputPort, out var connectionId))
            {
                return _connections.TryGetValue(connectionId, out connection);
            }
            
            connection = default;
            return false;
        }
        public bool TryGetConnection(ISendingPort outputPort, out ConnectionData connection)
        {
            if (_connectionsByOutput.TryGetValue(outputPort, out var connectionId))
            {
                return _connections.TryGetValue(connectionId, out connection);
            }
            
            connection = default;
            return false;
        }
        public bool TryGetConnection(int id, out ConnectionData connection) =>
            _connections.TryGetValue(id, out connection);

        /// <summary>
        /// Unknown ids are ignored and fire no event.
        /// </summary>
        public void RemoveConnection(int id)
        {
            if (_connections.TryGetValue(id, out var connection))
            {
                _connections.Remove(id);
                // A port that has since been connected anew keeps its entry for the newer id.
                if (connection.ReceivingPort != null && _connectionsByInput.TryGetValue(connection.ReceivingPort, out var inputId) && inputId == id)
                    _connectionsByInput.Remove(connection.ReceivingPort);
                else _connectionsByInput.RemoveSingleItemWithValue(id);
                
                if (connection.SendingPort != null && _connectionsByOutput.TryGetValue(connection.SendingPort, out var outputId) && outputId == id)
                    _connectionsByOutput.Remove(connection.SendingPort);
                else _connectionsByOutput.RemoveSingleItemWithValue(id);
                // Only the sending side is notified, with null as its new partner. The removal
                // event fires after all tables are updated, so handlers already see the connection
                // gone.
                connection.SendingPort?.OnConnectedPortChanged(null);
                OnConnectionRemoved.Execute(id);
            }
        }

        /// <summary>
        /// Ends both event streams before clearing the tables, so no removal events fire for the
        /// connections dropped here.
        /// </summary>
        public void Dispose()
        {
            OnConnectionAdded.Dispose();
            OnConnectionRemoved.Dispose();
            _connectionsByInput.Clear();
            _connectionsByOutput.Clear();
            _connections.Clear();
        }
        
        /// <returns> Shallow copy of connection keys array </returns>
        public int[] GetConnectionKeysCopy() => _connections.Keys.ToArray();
    }
}
