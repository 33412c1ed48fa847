/*
 * Builds a ProductionModule from the production model stored under a structure's ModelId and from
 * the recipe model that production model names.
 */
using ModelService;

namespace Game
{
    public class ProductionModuleBuilder
    {
        private readonly IItemModelStorage<ProductionModel> _productionModels;
        private readonly IItemModelStorage<RecipeModel> _recipeModels;

        public ProductionModuleBuilder(IModelStorage modelStorage)
        {
            _productionModels = modelStorage.GetStorage<ProductionModel>();
            _recipeModels = modelStorage.GetStorage<RecipeModel>();
        }

        public ProductionModule Build(ModularStructure structure)
        {
            ProductionModule productionModule = new ProductionModule(structure);

            ProductionModel structureProductionModel = _productionModels.Get(structure.ModelId);

            // The recipe is found through the production model's RecipeId, not through the
            // structure's own id.
            productionModule.SetRecipe(_recipeModels.Get(structureProductionModel.RecipeId));

            foreach (var initialParameter in structureProductionModel.InitialParameters)
            {
                productionModule.ProcessSettings.ApplySetup(initialParameter);
                // Settings receive each parameter's configured Value, while the live situation
                // value starts at DefaultValue. Forced notify makes subscribers see that value
                // even when it equals the property's initial 0.
                productionModule.SituationParameters[initialParameter.Parameter]
                    .SetValueAndForceNotify(initialParameter.DefaultValue);
            }

            return productionModule;
        }

        /// <summary>
        /// Lets callers check that a production model exists for an id before calling Build.
        /// </summary>
        public bool IfStructureCanProduce(string id) => _productionModels.HasKey(id);
    }
}
