/*
 * Creates an EmergencyModule for a structure, taking the repair time from the StructureModel
 * stored under the structure's ModelId; the module starts unbroken with TimeLeft 0.
 */
using ModelService;

namespace Game
{
    public class EmergencyModuleBuilder
    {
        private readonly IItemModelStorage<StructureModel> _structureModels;

        public EmergencyModuleBuilder(IModelStorage modelStorage)
        { 
            _structureModels  = modelStorage.GetStorage<StructureModel>();
        }

        public EmergencyModule Build(ModularStructure structure)
        {
            StructureModel structureModel = _structureModels.Get(structure.ModelId);
            return new EmergencyModule(structureModel.RepairTime, structure);
        }
    }
}
