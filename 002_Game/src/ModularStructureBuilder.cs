/*
 * Builds modular structures in three steps: it creates the structure, fills in the
 * transporting-structure data, and then attaches modules chosen from the model id. Module builders
 * arrive bundled in one inject protocol struct, and its transporting part goes to the base
 * builder. Production and click-collider modules are added only when the model id allows them,
 * while busy, construction, emergency and controller modules are always added. Function strings
 * from the modular model then set the input and output storages, and a valid workstation position
 * adds a workstation view that the busy module is pointed at.
 */
using EntityService;
using ModelService;
using UniRx;
using UnityEngine;

namespace Game
{
    public class ModularStructureBuilder : TransportingStructureBuilder
    {
        private readonly StorageModuleBuilder _storageModuleBuilder;
        private readonly ProductionModuleBuilder _productionModuleBuilder;
        private readonly StateModulesBuilder _stateModulesBuilder;
        private readonly IItemModelStorage<ModularStructureModel> _modularModels;
        private readonly BusyModuleBuilder _busyModuleBuilder;
        private readonly ConstructionModuleBuilder _constructionModuleBuilder;
        private readonly EmergencyModuleBuilder _emergencyModuleBuilder;

        public ModularStructureBuilder(ModuleBuildersInjectProtocol injectProtocol) : base(injectProtocol.TransportingStructureInjectProtocol)
        {
            _busyModuleBuilder = injectProtocol.BusyModuleBuilder;
            _constructionModuleBuilder = injectProtocol.ConstructionModuleBuilder;
            _storageModuleBuilder = injectProtocol.StorageModuleBuilder;
            _productionModuleBuilder = injectProtocol.ProductionModuleBuilder;
            _stateModulesBuilder = injectProtocol.StateModulesBuilder;
            _emergencyModuleBuilder = injectProtocol.EmergencyModuleBuilder;

            // The modular models are read here and looked up by model id both in AddFunctional and
            // for the workstation position.
            _modularModels = ModelStorage.GetStorage<ModularStructureModel>();
        }

        public override SceneEntity Build(string guid, string modelId, CellSide orientation)
        {
            var modularStructure = new ModularStructure(guid);
            // Preparation runs before RegisterEntity, so the structure already holds all its
            // modules when it is registered.
            PrepareModularStructure(modelId, modularStructure, orientation);
            RegisterEntity(modularStructure);
            return modularStructure;
        }

        protected void PrepareModularStructure(string modelId, ModularStructure structure, CellSide orientation)
        {
            PrepareTransportingStructureData(modelId, structure, orientation);

            // The same test decides in StateModulesBuilder whether the production and
            // accident-stop states are added.
            if (_productionModuleBuilder.IfStructureCanProduce(modelId))
            {
                var production = _productionModuleBuilder.Build(structure);
                structure.Modules[StructureModuleType.Production] = production;
            }

            // A structure is clickable exactly when a ModularStructureModel exists for its id.
            if (StructureHelper.IsStructureClickable(modelId, ModelStorage))
            {
                structure.Modules[StructureModuleType.ClickCollider] = new ClickColliderModule(EntityStorage, structure);
            }

            var busyModule = _busyModuleBuilder.Build(structure);
            structure.Modules[StructureModuleType.Busy] = busyModule;

            var constructionModule = _constructionModuleBuilder.Build(structure);
            structure.Modules[StructureModuleType.Construction] = constructionModule;

            EmergencyModule emergencyModule = _emergencyModuleBuilder.Build(structure);
            structure.Modules[StructureModuleType.Emergency] = emergencyModule;

            // StateModulesBuilder.Build already stores the states module under Controller, so this
            // line writes the same instance again.
            structure.Modules[StructureModuleType.Controller] = _stateModulesBuilder.Build(structure);

            // Functions are applied after the fixed modules, so a storage function adds its own
            // Storage module alongside them.
            AddFunctional(structure);

            var modularModel = _modularModels.Get(modelId);
            if (modularModel.WorkStationPosition.IsValid)
            {
                var workStation = ViewBuilder.AddWorkstationView(structure, modularModel.WorkStationPosition);
                // The work transform is set only if the module stored under Busy is a BusyModule.
                if (structure.TryGetModule<BusyModule>(StructureModuleType.Busy, out var busy))
                    busy.SetWorkTransform(workStation);
            }

            // Membership in the entity list is disposed with the structure's LifecycleObject.
            AddToEntitiesList(structure).AddTo(structure.LifecycleObject);
        }

        private void AddFunctional(ModularStructure structure)
        {
            var model = _modularModels.Get(structure.ModelId);
            // A model without a function list leaves the storages as the earlier preparation set
            // them.
            if (model.Functions == null) return;
            foreach (var function in model.Functions)
            {
                if (string.IsNullOrEmpty(function))
                {
                    continue;
                }
                // Each function has the form kind:argument, so for example receive:Any gives the
                // kind receive and the argument Any. Kinds other than the three below are skipped,
                // and when several functions set the same storage, the later one wins: for
                // ["produce:x", "storage"] the storage module replaces the produce output.
                var split = function.Split(':');
                switch (split[0])
                {
                    case "produce":
                        // The argument and the model storage are passed to the output storage
                        // created here.
                        structure.OutputStorage = new Dev_InfiniteResourceSupplier(split[1], ModelStorage);
                        break;
                    case "receive":
                        // An argument of Any gives the structure a utilizing storage as input, and
                        // any other argument gives it a recycler built from that argument.
                        if (split[1] == "Any")
                        {
                            structure.InputStorage = new Dev_UtilizingStorage();
                            break;
                        }

                        structure.InputStorage = new ResourceRecycler(split[1]);
                        break;
                    // One storage module serves as both the input and the output, and it is also
                    // registered under the Storage key.
                    case "storage":
                        var storageModule = _storageModuleBuilder.Build(structure.ModelId);
                        structure.Modules[StructureModuleType.Storage] = storageModule;
                        structure.InputStorage = storageModule;
                        structure.OutputStorage = storageModule;
                        break;
                }
            }
        }

        /// <summary>
        /// Bundles every builder this class needs, so the constructor takes a single argument.
        /// </summary>
        public readonly struct ModuleBuildersInjectProtocol
        {
            public readonly TransportingStructureBuilderInjectProtocol TransportingStructureInjectProtocol;
            public readonly StorageModuleBuilder StorageModuleBuilder;
            public readonly ProductionModuleBuilder ProductionModuleBuilder;
            public readonly StateModulesBuilder StateModulesBuilder;
            public readonly ConstructionModuleBuilder ConstructionModuleBuilder;
            public readonly BusyModuleBuilder BusyModuleBuilder;
            public readonly EmergencyModuleBuilder EmergencyModuleBuilder;

            public ModuleBuildersInjectProtocol(
                TransportingStructureBuilderInjectProtocol transportingInjectProtocol, 
                StorageModuleBuilder storageModuleBuilder, 
                ProductionModuleBuilder productionModuleBuilder, 
                StateModulesBuilder stateModulesBuilder,
                ConstructionModuleBuilder constructionModuleBuilder,
                BusyModuleBuilder busyModuleBuilder, EmergencyModuleBuilder emergencyModuleBuilder)
            {
                this.TransportingStructureInjectProtocol = transportingInjectProtocol;
                StorageModuleBuilder = storageModuleBuilder;
                ProductionModuleBuilder = productionModuleBuilder;
                StateModulesBuilder = stateModulesBuilder;
                ConstructionModuleBuilder = constructionModuleBuilder;
                BusyModuleBuilder = busyModuleBuilder;
                EmergencyModuleBuilder = emergencyModuleBuilder;
            }
        }
    }
}
