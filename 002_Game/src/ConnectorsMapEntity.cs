/*
 * Keeps a lazily rebuilt map from world grid cells to the connectors of placed transporting
 * structures. A dirty flag shared by all members is cleared only by GetConnectorsMap. It is set
 * when a structure is added or removed through AddPlacedStructure, when a tracked controller
 * module changes state, and, once Init has run, when the storage's EntitiesList of transporting
 * structures adds or removes an element. The lookup methods read through GetConnectorsMap, so the
 * first query after any change pays for one full rebuild.
 */
using System;
using System.Collections.Generic;
using CommandService;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using EntityService;
using ModelService;
using UniRx;
using UnityEngine;

namespace Game
{
    public class ConnectorsMapEntity: IEntity, IInitializableEntity
    {
        public string Guid => nameof(ConnectorsMapEntity);

        private readonly EntityStorage _entityStorage;

        /// <summary>
        /// The map is built only from the structures registered through AddPlacedStructure, not
        /// from the EntitiesList that Init listens to.
        /// </summary>
        private readonly HashSet<TransportingStructure> _placedTransportingStructures = new HashSet<TransportingStructure>();

        private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();

        private bool _isConnectorsMapUpToDate = false;

        /// <summary>
        /// This dictionary is reused across rebuilds: it is cleared and refilled in place, so the
        /// dictionary handed out by GetConnectorsMap changes under any caller that keeps it.
        /// </summary>
        private Dictionary<Vector2Int, ConnectorInfo> _cachedConnectorsMap = 
            new Dictionary<Vector2Int, ConnectorInfo>();

        public ConnectorsMapEntity(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// The returned handle is owned by the caller. Disposing it removes the structure, marks
        /// the map stale and ends the state subscription. Only a ModularStructure with a Controller
        /// StatesModule gets that subscription, and every state emission marks the map stale.
        /// </summary>
        public IDisposable AddPlacedStructure(TransportingStructure transportingStructure)
        {
            _placedTransportingStructures.Add(transportingStructure);
            _isConnectorsMapUpToDate = false;

            var disposable = new CompositeDisposable();
            
            if (transportingStructure is ModularStructure modularStructure
                && modularStructure.TryGetModule(StructureModuleType.Controller, out StatesModule statesModule))
            {
                statesModule.StateProperty.Subscribe(_ => _isConnectorsMapUpToDate = false).AddTo(disposable);
            }

            disposable.Add(Disposable.Create(() =>
            {
                _placedTransportingStructures.Remove(transportingStructure);
                _isConnectorsMapUpToDate = false;
            }));

            return disposable;
        }

        /// <summary>
        /// Ends only the subscriptions made in Init; handles returned by AddPlacedStructure stay
        /// with their callers.
        /// </summary>
        public void Dispose()
        {
            _compositeDisposable.Dispose();
            _placedTransportingStructures.Clear();
        }
        
        /// <summary>
        /// True only when the cell holds a connector whose port type and orientation both match
        /// exactly.
        /// </summary>
        public bool IsConnectorPresent(UnityEngine.Vector2Int gridPosition, PortType portType,
            CellSide orientation)
        {
            return GetConnectorsMap().TryGetValue(gridPosition, out var connector) &&
                   connector.Config.PortType == portType && connector.Orientation == orientation;
        }

        public bool TryGetConnector(UnityEngine.Vector2Int gridPosition, PortType portType, CellSide orientation, out PortConnectionType connectionType)
        {
            if (GetConnectorsMap().TryGetValue(gridPosition, out var connector) &&
                connector.Config.PortType == portType && connector.Orientation == orientation)
            {
                connectionType = connector.ConnectionType;
                return true;
            }
            
            connectionType = default;
            return false;
        }
        
        public IReadOnlyDictionary<Vector2Int, ConnectorInfo> GetConnectorsMap()
        {
            if (_isConnectorsMapUpToDate)
            {
                return _cachedConnectorsMap;
            }
                
            _cachedConnectorsMap.Clear();
            // Later writes to a cell replace earlier ones, and HashSet iteration order is
            // unspecified, so when two structures share a cell it is not fixed which one survives.
            foreach (var structure in _placedTransportingStructures)
            {
                // A structure that is not yet constructed adds nothing. Inputs count only as end
                // points, and outputs count only as start points.
                if (!structure.IsConstructed)
                {
                    continue;
                }
                
                foreach (var inputPort in structure.InputPorts)
                {
                    if (!inputPort.IsEndPoint)
                    {
                        continue;
                    }

                    var connector = new ConnectorInfo
                    {
                        Config = inputPort.TransportationConfig,
                        ConnectionType = PortConnectionType.In,
                        Orientation = inputPort.CellSide
                    };

                    // ResourceId stays null when the port reports no main resource.
                    if (inputPort.TryGetMainTransferResource(out var mainResourceType))
                    {
                        connector.ResourceId = mainResourceType;
                    }
                    
                    _cachedConnectorsMap[inputPort.WorldGridPos] = connector;
                }

                foreach (var outputPort in structure.OutputPorts)
                {
                    if (!outputPort.IsStartPoint)
                    {
                        continue;
                    }
                    
                    // Inputs are written first, so an output on a cell already holding an input is
                    // marked InOut. Its config and orientation then replace the input's.
                    var connectionType = _cachedConnectorsMap.ContainsKey(outputPort.WorldGridPos)
                        ? PortConnectionType.InOut
                        : PortConnectionType.Out;

                    var connector = new ConnectorInfo
                    {
                        Config = outputPort.TransportationConfig,
                        ConnectionType = connectionType,
                        Orientation = outputPort.CellSide
                    };
                    
                    if (outputPort.TryGetMainTransferResource(out var mainResourceType))
                    {
                        connector.ResourceId = mainResourceType;
                    }
                    
                    _cachedConnectorsMap[outputPort.WorldGridPos] = connector;
                }
            }

            _isConnectorsMapUpToDate = true;

            return _cachedConnectorsMap;
        }

        public void Init()
        {
            // Requires an EntitiesList<TransportingStructure> to be in the entity storage already.
            // Its add and remove events only mark the map stale; they do not change the placed
            // set.
            var list = _entityStorage.GetSingleByType<EntitiesList<TransportingStructure>>();
            
            list.OnElementAdded.Subscribe(_ => _isConnectorsMapUpToDate = false).AddTo(_compositeDisposable);
            list.OnElementRemoved.Subscribe(_ => _isConnectorsMapUpToDate = false).AddTo(_compositeDisposable);
        }

        /// <summary>
        /// Holds one cell's entry; Config and Orientation come from whichever port was written last
        /// for that cell.
        /// </summary>
        public struct ConnectorInfo
        {
            public PortConnectionType ConnectionType;
            public CellSide Orientation;
            public PortTransportationConfig Config;
            public string ResourceId;
        }
    }
}
