/*
 * Rebuilds transportation chains after the shared connection list changes. Connection events only
 * set a flag, and the work happens on the next fixed tick. It collects every connection whose
 * sending port is a start point, keeps existing chains that still run from a start point to an end
 * point through plain intermediate connections, and disposes the others. For each start connection
 * not already heading a kept chain, it follows receiving ports to their exit ports, connection by
 * connection, and adds the resulting chain to the list that ResourcesTransportationSystem walks.
 */
using System.Collections.Generic;
using EntityService;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Systems
{
    public class TransportationChainAssembleSystem: FixedTickSystem
    {
        private readonly EntityStorage _entityStorage;
        
        private ConnectionsListEntity _connectionsList;
        private EntitiesList<TransportationChain> _transportationChains;

        private bool _connectionsChanged = false;
        
        private bool _transportationChainsExists = false;

        public TransportationChainAssembleSystem(TickableManager tickableManager, EntityStorage entityStorage) : base(tickableManager)
        {
            _entityStorage = entityStorage;
        }

        public override void Init()
        {
            base.Init();
            
            _connectionsList = _entityStorage.GetSingleByType<ConnectionsListEntity>();
            _transportationChains = _entityStorage.GetSingleByType<EntitiesList<TransportationChain>>();

            _transportationChains.IsNotEmptyProperty.Subscribe(x => _transportationChainsExists = x).AddTo(CompositeDisposable);
            _connectionsList.OnConnectionAdded.Subscribe(_ => _connectionsChanged = true).AddTo(CompositeDisposable);
            _connectionsList.OnConnectionRemoved.Subscribe(_ => _connectionsChanged = true).AddTo(CompositeDisposable);
        }

        public override void FixedTick()
        {
            if (!_connectionsChanged)
            {
                return;
            }

            // These are the candidate chain heads, keyed by connection id.
            var startConnectionIds = new HashSet<int>();

            foreach (var connectionPair in _connectionsList)
            {
                if (connectionPair.Value.SendingPort.IsStartPoint)
                {
                    startConnectionIds.Add(connectionPair.Key);
                }
            }
            
            //validate chains and destroy invalid one

            if (_transportationChainsExists)
            {
                var destroyingChainsCount = 0;
                var destroyingChains = new List<TransportationChain>();
                foreach (var chain in _transportationChains)
                {
                    if (IsChainValid(chain))
                    {
                        // A start connection that already heads a valid chain is removed from the
                        // candidates, so no duplicate chain is built for it.
                        startConnectionIds.Remove(chain.StartConnectionId);
                        continue;
                    }

                    // Invalid chains are only collected here and are disposed after the loop has
                    // finished.
                    destroyingChains.Add(chain);
                    destroyingChainsCount++;
                }

                if (destroyingChainsCount > 0)
                {
                    for (var i = 0; i < destroyingChainsCount; i++)
                    {
                        destroyingChains[i].Dispose();
                    }
                    destroyingChains.Clear();
                }
            }

            if (startConnectionIds.Count > 0)
            {
                foreach (var connectionId in startConnectionIds)
                {
                    // Each remaining start connection gets a fresh chain whose first entry is the
                    // start connection itself.
                    var chain = new TransportationChain();
                    var chainConnectionsSet = new HashSet<int>();
                    
                    chain.Connections.Add(connectionId);
                    var connection = _connectionsList[connectionId];
                    do
                    {
                        var receivingPort = connection.ReceivingPort;
                        // A step fails when the receiving port has no exit port or that exit port
                        // has no connection; either case ends the chain early.
                        if (receivingPort.TryGetExitPort(out var sendingPort))
                        {
                            if (_connectionsList.TryGetConnection(sendingPort, out var nextConnection))
                            {
                                connection = nextConnection;
                                
                                var nextConnectionId = connection.ID;
                                chain.Connections.Add(nextConnectionId);
                                
                                // An id is appended before the repeat check, so on a loop the
                                // repeated id appears twice at the chain's tail and the walk
                                // stops.
                                if (chainConnectionsSet.Contains(nextConnectionId))
                                {
                                    break;
                                }
                                
                                chainConnectionsSet.Add(nextConnectionId);
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                        
                    } while (!connection.ReceivingPort.IsEndPoint);
                    
                    // The chain is added even when the walk stopped early; it is rejected by
                    // IsChainValid on the next rebuild only if its ends are not a start and an end
                    // point.
                    _transportationChains.AddElement(chain);
                }
            }
            
            // The flag is cleared only after the full rebuild, so changes raised during it still
            // trigger the next pass.
            _connectionsChanged = false;
        }

        /// <summary>
        /// A chain is valid when its start connection exists with a start-point sender, its end
        /// connection exists with an end-point receiver, and every connection between them exists
        /// and is neither a start nor an end point.
        /// </summary>
        private bool IsChainValid(TransportationChain chain)
        {
            if (chain == null)
            {
                return false;
            }

            var connections = chain.Connections;
            var length = chain.Length;
            
            if (_connectionsList.TryGetConnection(chain.StartConnectionId, out var startConnection))
            {
                var output = startConnection.SendingPort;
                if (!output.IsStartPoint)
                {
                    return false;
                }
                
                if (_connectionsList.TryGetConnection(chain.EndConnectionId, out var endConnection))
                {
                    var input = endConnection.ReceivingPort;
                    if (!input.IsEndPoint)
                    {
                        return false;
                    }
                    
                    if (length > 2)
                    {
                        // Only interior entries are checked; for example, a length of 4 checks
                        // indices 1 and 2, and a length of 2 or less has none.
                        for (var i = 1; i < length - 1; i++)
                        {
                            if (_connectionsList.TryGetConnection(connections[i], out var connection))
                            {
                                if (connection.ReceivingPort.IsEndPoint || connection.SendingPort.IsStartPoint)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
