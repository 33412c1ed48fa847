/*
 * A transporting structure that holds its behaviour as modules in a dictionary keyed by module
 * type, so each type has at most one module, and it disposes those modules along with itself.
 */
using System.Collections.Generic;

namespace Game
{
    public class ModularStructure : TransportingStructure
    {
        public override bool IsConstructed
        {
            // A structure with no construction module counts as constructed; when one exists, that
            // module decides.
            get => !TryGetModule<ConstructionModule>(StructureModuleType.Construction, out var module) || module.IsConstructed;
        }

        public readonly Dictionary<StructureModuleType, IStructureModule> Modules = new Dictionary<StructureModuleType, IStructureModule>();

        public ModularStructure(string guid) : base(guid)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            // Modules are disposed after the base, and then the map is emptied so a second Dispose
            // finds no modules.
            foreach (var module in Modules.Values)
            {
                module.Dispose();
            }

            Modules.Clear();
        }

        public bool TryGetModule<T>(StructureModuleType moduleType, out T module) where T : IStructureModule
        {
            // This returns false both when the key is absent and when the stored module is not of
            // type T.
            if(Modules.TryGetValue(moduleType, out var potentialModule) && potentialModule is T requestedModule)
            {
                module = requestedModule;
                return true;
            }

            module = default;
            return false;
        }
    }
}
