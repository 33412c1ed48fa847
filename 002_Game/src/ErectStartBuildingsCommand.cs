/*
 * Builds every structure that the lock map models mark as prebuilt, at its fixed grid position and
 * orientation. Each one goes through CreateStructureCommand.Execute with InstantConstruction set,
 * so modular ones are finished at once without the construction view. The construction cost is
 * deducted as for any other placement.
 */
using CommandService;
using Cysharp.Threading.Tasks;
using EntityService;
using Services;
using ModelService;

namespace Game
{
    public class ErectStartBuildingsCommand : Command
    {
        public override string Id => "ErectStartBuildingsCommand";
        
        private readonly IModelStorage _modelStorage;
        private readonly ICommandStorage _commandStorage;
        
        public ErectStartBuildingsCommand(IModelStorage modelStorage, ICommandStorage commandStorage)
        {
            _modelStorage = modelStorage;
            _commandStorage = commandStorage;
        }

        protected override void DoSync()
        {
            var lockMapModels = _modelStorage.GetAllItems<StructureLockMapModel>();
            var createStructureCommand = _commandStorage.Get<CreateStructureCommand>();
            foreach (var mapModel in lockMapModels)
            {
                // The lock map model's Id is used directly as the structure model id.
                string structureId = mapModel.Id;
                
                foreach (var position in mapModel.FixedPositions)
                {
                    if (position.IsPrebuilded)
                    {
                        // SpecialGuid is left null, so each building gets a new GUID, and
                        // IsChained stays false.
                        var createStructureProtocol = new CreateStructureCommand.StructureCreatingProtocol
                        {
                            ModelId = structureId,
                            InitialCellPos = position.GridPos,
                            Orientation = position.Orientation,
                            InstantConstruction = true
                        };
                    
                        createStructureCommand.Execute(createStructureProtocol);
                    }
                }
            }
        }
    }
}
