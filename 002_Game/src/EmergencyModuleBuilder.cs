using ModelService;

namespace Game
{
    public class EmergencyModuleBuilder
    {
        private readonly IItemModelStorage<StructureModel> _structureModel;

        public EmergencyModuleBuilder(IModelStorage modelStorage)
        { 
            _structureModel  = modelStorage.GetStorage<StructureModel>();
        }

        /// <summary>
        /// Reads the repair time from the structure model with the same id as the structure.
        /// </summary>
        public EmergencyModule Build(ModularStructure structure)
        {
            StructureModel structureModel = _structureModel.Get(structure.ModelId);
            return new EmergencyModule(structureModel.RepairTime, structure);
        }
    }
}
