/*
 * Keeps the shared connection list in step with the ports of transporting structures. When a
 * structure is added to the entity list, its input and output ports go into two maps keyed by port
 * position, and each reposition re-registers them; removal drops them. Any such change marks the
 * connections dirty. On the next fixed tick, connections whose ports are gone or mismatched are
 * removed, and each receiving port without a valid connection is joined to a compatible sending
 * port at the opposite position. Every sending port is then told its current receiving port.
 */
using System.Collections.Generic;
using EntityService;
using Game.Utils;
using UniRx;
using Zenject;

namespace Game.Systems
{
    public class PortConnectionSystem: FixedTickSystem
    {
        private EntityStorage _entityStorage;
        private ConnectionsListEntity _connections;
        
        /// <summary>
        /// Each position holds one port per direction, so a port added later at the same position
        /// replaces the earlier one.
        /// </summary>
        private readonly Dictionary<PortPosition, IReceivingPort> _receivingPorts = new();
        private readonly Dictionary<PortPosition, ISendingPort> _sendingPorts = new();
        /// <summary>
        /// Reposition subscriptions are kept per structure, outside CompositeDisposable, so each
        /// one can be ended when its structure is removed.
        /// </summary>
        private readonly Dictionary<TransportingStructure, System.IDisposable> _repositionSubscriptions = new();

        private bool _recalculateConnections = false;

        public PortConnectionSystem(TickableManager tickableManager, EntityStorage entityStorage) : base(tickableManager)
        {
            _entityStorage = entityStorage;
        }

        public override void Init()
        {
            base.Init();
            
            _connections = _entityStorage.GetSingleByType<ConnectionsListEntity>();
            var transportingStructures = _entityStorage.GetSingleByType<EntitiesList<TransportingStructure>>();

            transportingStructures.OnElementAdded
                .Subscribe(OnTransportingStructureCreated)
                .AddTo(CompositeDisposable);
            
            transportingStructures.OnElementRemoved
                .Subscribe(OnTransportingStructureDestroyed)
                .AddTo(CompositeDisposable);
        }

        public override void Dispose()
        {
            base.Dispose();
            
            _receivingPorts.Clear();
            _sendingPorts.Clear();
            foreach (var subscription in _repositionSubscriptions.Values) subscription.Dispose();
            _repositionSubscriptions.Clear();
        }

        public override void FixedTick()
        {
            // However many ports changed since the last fixed tick, the recalculation runs only
            // once.
            if (!_recalculateConnections)
            {
                return;
            }

            _recalculateConnections = false;

            //validate connections
            var connectionKeys = _connections.GetConnectionKeysCopy();
            // The keys are taken before this loop, which removes connections while it runs.
            foreach (var connectionKey in connectionKeys)
            {
                var connection = _connections[connectionKey];
                if (!IsConnectionValid(connection))
                {
                    _connections.RemoveConnection(connectionKey);
                }
            }
            
            //looking for new compatible connections
            foreach (var inputPortPair in _receivingPorts)
            {
                var key = inputPortPair.Key;
                var receivingPort = inputPortPair.Value;

                //check if there's existing valid connection
                if (_connections.TryGetConnection(receivingPort, out var existingConnection))
                {
                    // A receiving port that keeps a valid connection is left alone; an invalid one
                    // is removed before a new partner is looked for.
                    if (IsConnectionValid(existingConnection))
                    {
                        continue;
                    }
                    _connections.RemoveConnection(existingConnection.ID);
                }

                //check if exists sending point with opposite port position
                var opposite = key.ToOpposite();
                // Only a sending port registered at exactly the opposite position is a candidate.
                if (_sendingPorts.TryGetValue(opposite, out var sendingPort))
                {
                    //check for input/output config compatibility
                    if (ArePortsConnectable(receivingPort, sendingPort))
                    {
                        _connections.AddConnection(receivingPort, sendingPort);
                    }
                }
            }

            // Every sending port is notified after each recalculation, whether or not its
            // connection changed.
            foreach (var sendingPort in _sendingPorts.Values)
            {
                _connections.TryGetConnection(sendingPort, out var connection);
                sendingPort.OnConnectedPortChanged(connection.ReceivingPort);
            }
        }

        private void OnTransportingStructureCreated(TransportingStructure structure)
        {
            AddPorts(structure);
            
            // The reposition callback clears and re-adds the structure's ports at the new
            // positions.
            var dispose = structure.OnStructureRepositionedCommand.Subscribe(_ =>
            {
                ClearPorts(structure);
                AddPorts(structure);
            });
            _repositionSubscriptions[structure] = dispose;
        }

        private void AddPorts(TransportingStructure structure)
        {
            foreach (var receivingPort in structure.InputPorts)
            {
                _receivingPorts[receivingPort.PortPosition] = receivingPort;
            }

            foreach (var sendingPort in structure.OutputPorts)
            {
                _sendingPorts[sendingPort.PortPosition] = sendingPort;
            }

            _recalculateConnections = true;
        }

        private void OnTransportingStructureDestroyed(TransportingStructure structure)
        {
            // The reposition subscription is ended before the ports are cleared, so a later
            // reposition event cannot register ports of a removed structure again.
            if (_repositionSubscriptions.TryGetValue(structure, out var dispose))
            {
                dispose.Dispose();
                _repositionSubscriptions.Remove(structure);
            }
            
            ClearPorts(structure);
        }

        private void ClearPorts(TransportingStructure structure)
        {
            foreach (var inputPort in structure.InputPorts)
            {
                // Removal goes by value, not by key, so a port is found even if its position no
                // longer matches the key it was stored under.
                _receivingPorts.RemoveAllWithValue(inputPort);
            }

            foreach (var outputPort in structure.OutputPorts)
            {
                _sendingPorts.RemoveAllWithValue(outputPort);
            }
            _recalculateConnections = true;
        }

        private bool IsConnectionValid(ConnectionData connection)
        {
            if (connection.SendingPort != null)
            {
                var position = connection.SendingPort.PortPosition;
                // The port registered at that position has to be the same instance; a port that
                // moved or was replaced fails this check.
                if (_sendingPorts.TryGetValue(position, out var sendingPort) && sendingPort == connection.SendingPort)
                {
                    if (connection.ReceivingPort != null && _receivingPorts.TryGetValue(connection.ReceivingPort.PortPosition, out var receivingPort) && receivingPort == connection.ReceivingPort && ArePortsConnectable(connection.ReceivingPort, connection.SendingPort))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool ArePortsConnectable(IReceivingPort input, ISendingPort output)
        {
            // Compatible transport configs alone are not enough; the two positions also have to
            // face each other.
            return input.TransportationConfig.IsCompatible(output.TransportationConfig)
                   && input.PortPosition == output.PortPosition.ToOpposite();
        }
    }
}
