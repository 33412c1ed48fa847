/*
 * Builds a StorageModule from the StructureStorageModel with the given id and registers it in the
 * shared list of tracking storages.
 */
using System.Collections.Generic;
using EntityService;
using ModelService;
using UniRx;

namespace Game
{
    public class StorageModuleBuilder
    {
        private readonly EntityStorage _entityStorage;
        private readonly IItemModelStorage<StructureStorageModel> _storageModels;
        private readonly IModelStorage _modelStorage;

        public StorageModuleBuilder(
            EntityStorage entityStorage,
            IModelStorage modelStorage)
        {
            _entityStorage = entityStorage;
            _modelStorage = modelStorage;
            _storageModels = _modelStorage.GetStorage<StructureStorageModel>();
        }

        public StorageModule Build(string id, IReadOnlyDictionary<string, int> capacity = null)
        {
            StructureStorageModel structureStorageModel = _storageModels.Get(id);
            StorageModule module =  new StorageModule(
                capacity ?? structureStorageModel.ResourcesCapacity,
                _modelStorage);

            EntitiesList<ITrackingStorage> trackingStorages = _entityStorage.GetSingleByType<EntitiesList<ITrackingStorage>>();
            // The disposable returned by the registration is added to the module's
            // LifecycleObject, so disposing the module disposes it too.
            trackingStorages.AddElement(module).AddTo(module.LifecycleObject);
            return module;
        }
    }
}
