using ModelService;

namespace Game
{
    public class ConstructionModuleBuilder
    {
        private readonly IItemModelStorage<StructureModel> _structureModel;

        public ConstructionModuleBuilder(IModelStorage modelStorage)
        { 
            _structureModel  = modelStorage.GetStorage<StructureModel>();
        }

        /// <summary>
        /// Reads the construction time from the structure model with the same id as the structure.
        /// </summary>
        public ConstructionModule Build(ModularStructure structure)
        {
            StructureModel structureModel = _structureModel.Get(structure.ModelId); 
            return new ConstructionModule(structureModel.ConstructionTime, structure);
        }
    }
}
