/*
 * Creates a structure's states module, fills it with states, and hooks it into the per-tick
 * updates. The disabled, constructing and repairing states are always added. Producing structures
 * get a production state as Active plus an accident-stop state, and all other structures get a
 * transportation state as Active.
 */
using Game.ModularStructureStates;
using EntityService;
using UniRx;
using Zenject;

namespace Game
{
    public class StateModulesBuilder
    {
        private readonly EntityStorage _entityStorage;
        private readonly IInstantiator _instantiator;
        private readonly ProductionModuleBuilder _productionModuleBuilder;

        public StateModulesBuilder(EntityStorage entityStorage, IInstantiator instantiator, ProductionModuleBuilder productionModuleBuilder)
        {
            _entityStorage = entityStorage;
            _instantiator = instantiator;
            _productionModuleBuilder = productionModuleBuilder;
        }

        public StatesModule Build(ModularStructure structure)
        {
            var statesModule = new StatesModule(_instantiator, structure);
            // The module is registered under Controller at once, before any state is added.
            structure.Modules[StructureModuleType.Controller] = statesModule;

            statesModule.AddState<DisabledState>(ModularStructureStateId.Disabled);
            statesModule.AddState<ConstructingState>(ModularStructureStateId.Constructing);
            statesModule.AddState<RepairState>(ModularStructureStateId.Repairing);

            if (_productionModuleBuilder.IfStructureCanProduce(structure.ModelId))
            {
                statesModule.AddState<ProductionState>(ModularStructureStateId.Active);
                statesModule.AddState<AccidentStopState>(ModularStructureStateId.StoppedByAccident);
            }
            else
            {
                statesModule.AddState<TransportationUnitMainState>(ModularStructureStateId.Active);
            }

            // The states module joins the single list of tick receivers, and its membership ends
            // when the structure's LifecycleObject is disposed.
            var updatesList = _entityStorage.GetSingleByType<EntitiesList<IStructureTickReceiver>>();
            updatesList.AddElement(statesModule).AddTo(structure.LifecycleObject);

            return statesModule;
        }
    }
}
