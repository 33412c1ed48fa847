/*
 * Classifies structure ids by fixed strings. Conveyors and pipes are connectors that have a port
 * type, and ids that have a modular model are the clickable ones.
 */
using ModelService;

namespace Game
{
    public static class StructureHelper
    {
        public static bool TryGetStructureConnectorType(string structureId, out PortType portType)
        {
            // Both conveyor ids map to the default port type.
            if (IsConveyor(structureId))
            {
                portType = PortType.Default;
                return true;
            }

            switch (structureId)
            {
                case "liquid_pipe":
                    portType = PortType.Liquid;
                    return true;
                case "light_gas_pipe":
                    portType = PortType.LightGas;
                    return true;
                case "heavy_gas_pipe":
                    portType = PortType.HeavyGas;
                    return true;
                default:
                    // Non-connectors also receive Default, so only the return value tells them
                    // apart from conveyors.
                    portType = PortType.Default;
                    return false;
            }
        }

        public static bool IsConveyor(string structureId) => structureId == "conveyor_belt" || structureId == "fast_conveyor_belt";
        public static bool IsPipe(string structureId) => structureId == "light_gas_pipe" || structureId == "liquid_pipe" || structureId == "heavy_gas_pipe";
        public static bool IsStructureClickable(string modelId, IModelStorage modelStorage) => modelStorage.HasKey<ModularStructureModel>(modelId);

        public static bool IsStructureDestructible(string modelId)
        {
            // Destructible means being a connector: liquid_pipe is destructible, and any id that
            // is neither a conveyor nor a pipe is not.
            return TryGetStructureConnectorType(modelId, out _);
        }
    }
}
