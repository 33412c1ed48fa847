/*
 * Puts a production structure into an emergency. Each settable situation parameter is set to its
 * model's maximum, and the controller module is switched to the Repairing state.
 */
using CommandService;
using ModelService;

namespace Game
{
    public class CreateEmergencySituationCommand : Command
    {
        private readonly IItemModelStorage<ProductionModel> _productionModels;
        public override string Id => "CreateEmergencySituationCommand";

        public CreateEmergencySituationCommand(IModelStorage modelStorage)
        {
            _productionModels = modelStorage.GetStorage<ProductionModel>();
        }
        
        public void Execute(ModularStructure structure)
        {
            // A structure without a Production module is left untouched.
            if (structure.TryGetModule(StructureModuleType.Production, out ProductionModule productionModule))
            {
                var productionModel = _productionModels.Get(structure.ModelId);
                foreach (var parameter in productionModel.InitialParameters)
                {
                    var parameterType = parameter.Parameter;
                    // Parameters that are not settable keep their current value.
                    if (!parameterType.IsSettableParameter())
                    {
                        continue;
                    }
                    productionModule.SituationParameters.Parameters[parameterType].Value = parameter.MaxValue;
                }

                // The return value is ignored, so any structure with a Production module must also
                // have a Controller module.
                structure.TryGetModule(StructureModuleType.Controller, out StatesModule statesModule);
                statesModule.ChangeState(ModularStructureStateId.Repairing);
            }
        }
    }
}
