/*
 * Lists every structure model as its model id paired with its category, in the order GetAll
 * returns them. The array length equals the model count, and an empty storage gives an empty
 * array.
 */
using System.Collections.Generic;
using CommandService;
using ModelService;

namespace Game
{
    public class FormBuildableStructuresListCommand : Command
    {
        public override string Id => "FormBuildableStructuresListCommand";
        
        private readonly IItemModelStorage<StructureModel> _structureModels;
        
        public FormBuildableStructuresListCommand(IModelStorage modelStorage)
        {
            _structureModels = modelStorage.GetStorage<StructureModel>();
        }

        /// <summary>
        /// Builds a new array on every call and applies no filtering, so any model in the storage
        /// appears.
        /// </summary>
        public IList<BuildingConstructionInfo> Execute()
        {
            var allStructures = _structureModels.GetAll();
            int length = allStructures.Length;
            var buildingsInfo = new BuildingConstructionInfo[length];
            
            for (int i = 0; i < length; i++)
            {
                var structure = allStructures[i];
                
                buildingsInfo[i] = new BuildingConstructionInfo
                {
                    CategoryId = structure.Category,
                    ModelId = structure.Id
                };
            }
            
            return buildingsInfo;
        }
        
        public struct BuildingConstructionInfo
        {
            public string ModelId;
            public string CategoryId;
        }
    }
}
