/*
 * Creates a BusyModule for a placed structure by looking up the ProductionModel stored under the
 * structure's ModelId and passing its ServiceTime together with the structure.
 */
using CommandService;
using ModelService;
using UniRx;
using UnityEngine;

namespace Game
{
    public class BusyModuleBuilder
    {
        private readonly IModelStorage _modelStorage;

        public BusyModuleBuilder(IModelStorage modelStorage) {
            _modelStorage = modelStorage;
        }

        public BusyModule Build(ModularStructure structure) {
            var productionTime = _modelStorage.GetItem<ProductionModel>(structure.ModelId).ServiceTime;
            return new BusyModule(productionTime, structure);
        }
    }
}
