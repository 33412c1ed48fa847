/*
 * Turns a creation request into a placed scene entity. Execute checks the model id against the
 * modular, transporting and base structure storages and hands it to the first matching builder; if
 * none match, the generic scene entity builder is used. For structures it then clears destructible
 * occupants from the projected footprint and places and registers the structure on the grid
 * through PositionStructureCommand. It also deducts the construction cost from the player's honey
 * currency, optionally joins the structure to a chain and sets up its modules before publishing
 * the placement. Other entities are only moved to the centre of their start cell.
 */
using CommandService;
using Cysharp.Threading.Tasks;
using Services;
using ModelService;
using UniRx;
using UnityEngine;
using EntityService;

namespace Game
{
    public class CreateStructureCommand : Command
    {
        public override string Id => "CreateStructureCommand";
        private readonly IModelStorage _modelStorage;
        private readonly ModularStructureBuilder _modularStructureBuilder;
        private readonly TransportingStructureBuilder _transportingStructureBuilder;
        private readonly StructureBuilder _structureBuilder;
        private readonly SceneEntityBuilder _sceneEntityBuilder;
        private readonly EntityStorage _entityStorage;
        private readonly ICommandStorage _commandStorage;
        
        /// <summary>
        /// Typed views of the model storage; their HasKey checks decide which builder handles a
        /// model id.
        /// </summary>
        private readonly IItemModelStorage<ModularStructureModel> _modularModels;
        private readonly IItemModelStorage<TransportingStructureModel> _transportingModels;
        private readonly IItemModelStorage<StructureModel> _baseStructureModels;

        public CreateStructureCommand(
            IModelStorage modelStorage,
            ICommandStorage commandStorage,
            ModularStructureBuilder modularBuilder, 
            TransportingStructureBuilder transportingBuilder,
            StructureBuilder structureBuilder,
            SceneEntityBuilder sceneEntityBuilder, 
            EntityStorage entityStorage)
        {
            _modelStorage = modelStorage;
            _modularStructureBuilder = modularBuilder;
            _transportingStructureBuilder = transportingBuilder;
            _structureBuilder = structureBuilder;
            _sceneEntityBuilder = sceneEntityBuilder;
            _entityStorage = entityStorage;
            _commandStorage = commandStorage;

            // The three typed storages are resolved once here instead of on every Execute call.
            _modularModels = _modelStorage.GetStorage<ModularStructureModel>();
            _transportingModels = _modelStorage.GetStorage<TransportingStructureModel>();
            _baseStructureModels = _modelStorage.GetStorage<StructureModel>();
        }

        /// <summary>
        /// Needs a registered SceneLocationEntity in every case. For structures it also needs the
        /// model in the StructureModel storage, for the footprint and the cost, and a registered
        /// SessionDataContainer.
        /// </summary>
        public SceneEntity Execute(StructureCreatingProtocol protocol)
        {
            // A caller-supplied SpecialGuid is reused as given; otherwise a new GUID string is
            // generated. Only the three structure builders receive it, not the scene entity
            // builder.
            string generatedGuid = protocol.SpecialGuid ?? System.Guid.NewGuid().ToString();
            SceneEntity createdSceneEntity;
            // Stays true for all three structure storages and is cleared only in the fallback
            // branch. It chooses grid placement or plain positioning below.
            bool isBuilding = true;

            string structureModelId = protocol.ModelId;
            CellSide orientation = protocol.Orientation;
            
            // The check order sets priority: a model id present in several storages goes to the
            // modular builder first, then the transporting one, then the base one.
            if (_modularModels.HasKey(structureModelId))
            {
                createdSceneEntity = _modularStructureBuilder.Build(generatedGuid, structureModelId, orientation);
            }
            else if(_transportingModels.HasKey(structureModelId))
            {
                createdSceneEntity = _transportingStructureBuilder.Build(generatedGuid, structureModelId, orientation);
            }
            else if (_baseStructureModels.HasKey(structureModelId))
            {
                createdSceneEntity = _structureBuilder.Build(generatedGuid, structureModelId, orientation);
            }
            else
            {
                createdSceneEntity = _sceneEntityBuilder.Build(structureModelId);
                isBuilding = false;
            }

            var initialCell = protocol.InitialCellPos;
            SceneLocationEntity sceneEntity = _entityStorage.GetSingleByType<SceneLocationEntity>();
            if (isBuilding)
            {
                // The footprint is projected before the new structure occupies anything. Each cell
                // already taken is passed to ClearCell, which leaves occupants whose
                // CanBeDestroyed is false in place; placement continues either way.
                var cells = _commandStorage.Get<DefineGridCoordinatesCommand>().ProjectStructureOccupationMask(structureModelId, initialCell, orientation);
                var demolishCommand = _commandStorage.Get<DemolishStructuresCommand>();
                foreach (var cell in cells)
                    if (sceneEntity.OccupiedCells.ContainsKey(cell)) demolishCommand.ClearCell(cell);
                
                StructureEntity constructedStructure = createdSceneEntity as StructureEntity;
                // Sets the transform to the footprint's view centre, stores the grid position and
                // marks the footprint cells as occupied by this structure.
                _commandStorage.Get<PositionStructureCommand>().SetStructureInitialPosition(constructedStructure, sceneEntity, initialCell);

                var playerEntity = _entityStorage.GetSingleByType<SessionDataContainer>();
                // The cost is read from the StructureModel storage by the built entity's ModelId
                // and applied as a negative Add. For example, a cost of 25 adds -25 to
                // resource_honey.
                var cost = _modelStorage.GetItem<StructureModel>(constructedStructure.ModelId).ConstructionCost;
                playerEntity.Currency.Get<float>("resource_honey", 0).Add(-cost);

                // Only non-instant placements get the under-construction look.
                // MakeBuildingConstructed later switches to the finished look by passing true.
                if (!protocol.InstantConstruction)
                    _commandStorage.Get<ChangeStructureAppearanceCommand>().SetConstructionView(constructedStructure, false);

                if (protocol.IsChained)
                    AddToChain(constructedStructure, protocol.ChainedCount);

                // Repeats the modular check from the builder selection, so only entities built by
                // the modular builder reach PrepareModules.
                if (_modularModels.HasKey(structureModelId))
                    PrepareModules(constructedStructure, protocol.InstantConstruction);
                
                // Published last, after occupation, cost, chaining and module setup, so
                // subscribers receive a fully prepared structure.
                MessageBroker.Default.Publish(new StructurePlacedMessage(constructedStructure));
            }
            else
            {
                // Non-structures are not entered into the occupied cells; they sit at the cell
                // centre. For example, grid start (0,0,0), cell size (2,2) and cell (3,1) give
                // (7,0,3).
                Vector3 worldPosition = _commandStorage.Get<DefineGridCoordinatesCommand>().GridToWorldPosition(sceneEntity, initialCell, true);
                createdSceneEntity.Transform.position = worldPosition;
            }

            return createdSceneEntity;
        }
        
        /// <summary>
        /// Only ModularStructure instances are changed; any other structure passes through with no
        /// message. The Construction and Controller steps each run only if that module exists.
        /// PrepareModules passes replaceMaterials false because instant placements never received
        /// the construction view.
        /// </summary>
        public void MakeBuildingConstructed(StructureEntity structure, bool replaceMaterials = true)
        {
            if (structure is ModularStructure modularStructure)
            {
                if (modularStructure.TryGetModule(StructureModuleType.Construction, out ConstructionModule constructionModule))
                    constructionModule.IsConstructed = true;
                if (modularStructure.TryGetModule(StructureModuleType.Controller, out StatesModule statesModule))
                    statesModule.ChangeState(ModularStructureStateId.Active);
                if (replaceMaterials)
                    _commandStorage.Get<ChangeStructureAppearanceCommand>().SetConstructionView(structure, true);
                MessageBroker.Default.Publish(new BuildingConstructedMessage(modularStructure));
            }
        }
        
        /// <summary>
        /// The first chained structure creates and registers the shared chain entity; each call
        /// sets Count to the given value.
        /// </summary>
        private void AddToChain(StructureEntity structure, int chainedCount)
        {
            ChainConstructionEntity chainConstructionEntity;
            if (!_entityStorage.HasByType<ChainConstructionEntity>())
            {
                chainConstructionEntity = new ChainConstructionEntity { Count = chainedCount };
                _entityStorage.RegisterEntity(chainConstructionEntity);
            }
            else
            {
                chainConstructionEntity = _entityStorage.GetSingleByType<ChainConstructionEntity>();
                chainConstructionEntity.Count = chainedCount;
            }
            
            // The structure is appended to the shared list. Count is overwritten rather than
            // incremented, so it holds the last ChainedCount passed, not the list length.
            chainConstructionEntity.StructureEntities.Add(structure);
            structure.IsChained = true;
        }

        /// <summary>
        /// Called only for modular model ids, so the cast matches the modular builder's output.
        /// Structures without a Controller module are left as built. Otherwise an instant placement
        /// is finished at once, and a normal one enters the Constructing state.
        /// </summary>
        private void PrepareModules(StructureEntity structure, bool instantConstruction)
        {
            var modularStructure = structure as ModularStructure;
            if (modularStructure.Modules.ContainsKey(StructureModuleType.Controller))
            {
                if (instantConstruction)
                {
                    MakeBuildingConstructed(modularStructure, false);
                }
                else
                {
                    if (modularStructure.TryGetModule(StructureModuleType.Controller, out StatesModule statesModule))
                        statesModule.ChangeState(ModularStructureStateId.Constructing);
                }
            }
        }
        
        /// <summary>
        /// Unset fields keep their defaults. A null SpecialGuid means a generated GUID, and
        /// IsChained and InstantConstruction default to false.
        /// </summary>
        public struct StructureCreatingProtocol
        {
            public string ModelId;
            public Vector2Int InitialCellPos;
            public CellSide Orientation;
            public string SpecialGuid; 
            public bool IsChained;
            /// <summary>
            /// Written to the chain entity, which the first chained structure creates.
            /// </summary>
            public int ChainedCount;
            public bool InstantConstruction;
        }
    }
}
