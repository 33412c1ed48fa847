using System.Collections.Generic;
using System.Linq;
using ModelService;

namespace Game
{
    /// <summary>
    /// The input and output storages of a producer: one entry for each resource of its recipe, with
    /// the capacity from the structure's storage row, or else the volume one cycle needs.
    /// </summary>
    public class StorageConfigsManager
    {
        private readonly IItemModelStorage<ProductionModel> _productionModels;
        private readonly IItemModelStorage<RecipeModel> _recipeModels;
        private readonly IItemModelStorage<StructureStorageModel> _storageModels;

        public StorageConfigsManager(IModelStorage modelStorage)
        {
            _productionModels = modelStorage.GetStorage<ProductionModel>();
            _recipeModels = modelStorage.GetStorage<RecipeModel>();
            _storageModels = modelStorage.GetStorage<StructureStorageModel>();
        }

        /// <summary>
        /// A structure that produces nothing has neither storage.
        /// </summary>
        public StorageConfig GetStorageConfig(string modelId)
        {
            if (!_productionModels.HasKey(modelId))
                return default;

            var recipe = _recipeModels.Get(_productionModels.Get(modelId).RecipeId);
            var capacities = _storageModels.HasKey(modelId) ? _storageModels.Get(modelId).ResourcesCapacity : null;
            return new StorageConfig
            {
                HaveInputStorage = recipe.InputResources.Length > 0,
                HaveOutputStorage = recipe.HaveOutput,
                InputStorageCapacity = ToCapacity(recipe.InputResources, capacities),
                OutputStorageCapacity = ToCapacity(recipe.OutputResources, capacities)
            };
        }

        private static IReadOnlyDictionary<string, int> ToCapacity(ProductionResourcePortion[] portions,
            IReadOnlyDictionary<string, int> capacities)
        {
            return portions.ToDictionary(portion => portion.Type,
                portion => capacities != null && capacities.TryGetValue(portion.Type, out var capacity) ? capacity : portion.Volume);
        }
    }
}
