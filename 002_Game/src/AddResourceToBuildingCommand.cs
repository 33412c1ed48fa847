/*
 * Hands a resource portion to a modular structure's input storage, skipping structures without one
 * and discarding the out value the storage reports back.
 */
using CommandService;
using Newtonsoft.Json;
using UniRx;

namespace Game
{
    public class AddResourceToBuildingCommand : Command
    {
        public override string Id => nameof(AddResourceToBuildingCommand);

        public void Execute(ModularStructure structure, ProductionResourcePortion portion,
            bool requiresFullReceive)
        {
            if (structure.InputStorage == null) return;

            structure.InputStorage.TryAddResource(portion, out var _, requiresFullReceive);
        }
    }
}
