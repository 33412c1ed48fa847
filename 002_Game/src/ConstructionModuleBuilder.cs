/*
 * Creates a ConstructionModule for a structure by looking up its StructureModel by ModelId and
 * using that model's ConstructionTime as both total and remaining time.
 */
using ModelService;

namespace Game
{
    public class ConstructionModuleBuilder
    {
        private readonly IItemModelStorage<StructureModel> _structureModels;

        public ConstructionModuleBuilder(IModelStorage modelStorage)
        { 
            _structureModels  = modelStorage.GetStorage<StructureModel>();
        }

        public ConstructionModule Build(ModularStructure structure)
        {
            StructureModel structureModel = _structureModels.Get(structure.ModelId); 
            return new ConstructionModule(structureModel.ConstructionTime, structure);
        }
    }
}
