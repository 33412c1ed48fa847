/*
 * Builds transporting structures and their transport parts. Build creates the structure, fills it
 * through PrepareTransportingStructureData and then registers it. Preparation runs the shared base
 * setup first. It then either makes a balancer from hidden per-port conveyor belts, or creates
 * input and output storages plus one port per configured port, where InOut ports become a conveyor
 * belt that serves as both. Non-modular structures are then connected straight away, and every
 * structure is added to the connectors map for as long as its lifecycle lasts.
 */
using CommandService;
using EntityService;
using Game.Systems;
using JetBrains.Annotations;
using ModelService;
using UniRx;

namespace Game
{
    public class TransportingStructureBuilder : StructureBuilder
    {
        readonly IItemModelStorage<TransportingStructureModel> _transportingStructureModels;
        readonly PortsBuilder _portsBuilder;
        readonly ConveyorBeltBuilder _conveyorBeltBuilder;
        readonly StorageConfigsManager _storageConfigs;
        readonly ICommandStorage _commandStorage;

        public TransportingStructureBuilder(TransportingStructureBuilderInjectProtocol injectProtocol) : base(
            injectProtocol.StructureInjectProtocol)
        {
            _conveyorBeltBuilder = injectProtocol.ConveyorBeltBuilder;
            _transportingStructureModels = ModelStorage.GetStorage<TransportingStructureModel>();
            _portsBuilder = injectProtocol.PortsBuilder;
            _storageConfigs = injectProtocol.StorageConfigs;
            _commandStorage = injectProtocol.CommandStorage;
        }

        /// <summary>
        /// Registration comes after preparation, so the entity already has its ports and storages
        /// when it is registered.
        /// </summary>
        public override SceneEntity Build(string guid, [NotNull] string modelId, CellSide orientation)
        {
            var structure = new TransportingStructure(guid);
            PrepareTransportingStructureData(modelId, structure, orientation);
            RegisterEntity(structure);
            return structure;
        }

        protected void PrepareTransportingStructureData(string modelId, TransportingStructure structure,
            CellSide orientation)
        {
            // Base preparation runs before anything below that reads the structure, such as
            // structure.ModelId in BuildInputAndOutputStorages.
            PrepareStructureData(structure, modelId, orientation);

            var transportingStructureModel = _transportingStructureModels.Get(modelId);
            // Balancers get no storages and no entries in InputPorts or OutputPorts; their ports
            // exist only as the conveyors handed to BalancerEntity.
            if (transportingStructureModel.SpecialTags.Contains(TransportingStructureModel.BalancerTag))
            {
                var portCount = transportingStructureModel.PortsList.Length;
                var conveyors = new ConveyorBeltEntity[portCount];
                var positions = new PortPosition[portCount];
                for (var i = 0; i < portCount; i++)
                {
                    var port = transportingStructureModel.PortsList[i];
                    // Index i of conveyors and positions refers to the same port, so a three-port
                    // balancer gets three hidden belts that are kept out of the shared conveyor
                    // list.
                    conveyors[i] = _conveyorBeltBuilder.Build(new ConveyorBeltBuilder.ConstructionProtocol()
                    {
                        Structure = structure,
                        PortConfig = port,
                        DontAddToConveyorsList = true,
                        HideItemsOnConveyor = true
                    });
                    positions[i] = port.Position;
                }

                var balancer = new BalancerEntity(structure, conveyors, positions);
                // The balancer is owned by the structure's lifecycle, and its tick-receiver
                // registration ends with the balancer's own lifecycle.
                structure.LifecycleObject.Add(balancer);
                EntityStorage.GetSingleByType<EntitiesList<ITransportationTickReceiver>>().AddElement(balancer)
                    .AddTo(balancer.LifecycleObject);
            }
            else
            {
                BuildInputAndOutputStorages(structure);

                foreach (var config in transportingStructureModel.PortsList)
                {
                    // Each port config becomes exactly one port object; In ports go to InputPorts
                    // and Out ports go to OutputPorts.
                    switch (config.ConnectionType)
                    {
                        case PortConnectionType.In:
                            var receivingPort = _portsBuilder.BuildReceivingPort(structure, config);
                            structure.InputPorts.Add(receivingPort);
                            break;
                        case PortConnectionType.Out:
                            var sendingPort = _portsBuilder.BuildSendingPort(structure, config);
                            structure.OutputPorts.Add(sendingPort);
                            break;
                        // An InOut port is a single conveyor belt added to both InputPorts and
                        // OutputPorts, so the same object is found from either side.
                        case PortConnectionType.InOut:
                            var conveyor = _conveyorBeltBuilder.Build(new ConveyorBeltBuilder.ConstructionProtocol()
                            {
                                Structure = structure,
                                PortConfig = config
                            });
                            conveyor.AddTo(structure.LifecycleObject);
                            structure.InputPorts.Add(conveyor);
                            structure.OutputPorts.Add(conveyor);
                            break;
                    }
                }
            }

            // Modular structures are skipped here and are not connected by this builder.
            if (!ModelStorage.HasKey<ModularStructureModel>(modelId))
                _commandStorage.Get<SetStructureConnectionStatusCommand>().Connect(structure);

            // The connectors map entry is dropped when the structure's lifecycle ends.
            EntityStorage.GetSingleByType<ConnectorsMapEntity>().AddPlacedStructure(structure)
                .AddTo(structure.LifecycleObject);
        }

        /// <summary>
        /// Chooses storages from the model's storage config. Without an output storage the
        /// structure gets a Dev_UtilizingStorage, so OutputStorage is set on every path.
        /// InputStorage is left as it was when no input storage is configured.
        /// </summary>
        private void BuildInputAndOutputStorages(TransportingStructure structure)
        {
            var modelId = structure.ModelId;
            var storageConfig = _storageConfigs.GetStorageConfig(modelId);

            if (storageConfig.HaveInputStorage)
            {
                structure.InputStorage = new StorageObject(storageConfig.InputStorageCapacity, ModelStorage);
            }

            if (storageConfig.HaveOutputStorage)
            {
                // A modular model that lists the storage function among its Functions counts as
                // having external storage; a null Functions list counts as none.
                var hasExternalStorage = false;
                if (ModelStorage.HasKey<ModularStructureModel>(structure.ModelId))
                {
                    ModularStructureModel modularModel = ModelStorage.GetItem<ModularStructureModel>(structure.ModelId);
                    if (modularModel.Functions != null)
                    {
                        foreach (var function in modularModel.Functions)
                        {
                            if (function == ModularStructureFunctionKeys.StorageKey)
                            {
                                hasExternalStorage = true;
                                break;
                            }
                        }
                    }
                }
                
                // Without external storage, the output is a tracking storage registered in the
                // shared tracking list until the structure's lifecycle ends. With external
                // storage, a plain StorageObject is used and nothing is registered.
                if (!hasExternalStorage)
                {
                    var outputStorage = new StorageTrackingObject(storageConfig.OutputStorageCapacity, ModelStorage);
                    var trackingStorages = EntityStorage.GetSingleByType<EntitiesList<ITrackingStorage>>();
                    trackingStorages.AddElement(outputStorage).AddTo(structure.LifecycleObject);
                    structure.OutputStorage = outputStorage;
                }
                else
                {
                    structure.OutputStorage = new StorageObject(storageConfig.OutputStorageCapacity, ModelStorage);
                }
            }
            else structure.OutputStorage = new Dev_UtilizingStorage();
        }


        /// <summary>
        /// Groups the constructor's dependencies; the base builder's own protocol is passed on
        /// through StructureInjectProtocol.
        /// </summary>
        public readonly struct TransportingStructureBuilderInjectProtocol
        {
            public readonly StructureBuildInjectProtocol StructureInjectProtocol;
            public readonly ConveyorBeltBuilder ConveyorBeltBuilder;
            public readonly PortsBuilder PortsBuilder;
            
            public readonly StorageConfigsManager StorageConfigs;
            public readonly StorageModuleBuilder StorageModuleBuilder;
            public readonly ICommandStorage CommandStorage;

            public TransportingStructureBuilderInjectProtocol(StructureBuildInjectProtocol structureInjectProtocol,
                ConveyorBeltBuilder conveyorBeltBuilder, PortsBuilder portsBuilder,
                StorageConfigsManager storageConfigsManager, StorageModuleBuilder storageModuleBuilder,
                ICommandStorage commandStorage)
            {
                StructureInjectProtocol = structureInjectProtocol;
                ConveyorBeltBuilder = conveyorBeltBuilder;
                PortsBuilder = portsBuilder;
                StorageConfigs = storageConfigsManager;
                StorageModuleBuilder = storageModuleBuilder;
                CommandStorage = commandStorage;
            }
        }
    }
}
