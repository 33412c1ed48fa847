/*
 * Resource type and volume pair; Empty has an empty type and zero volume.
 */
namespace Game
{
    public struct ProductionResourcePortion
    {
        public string Type;
        public int Volume;
        public static ProductionResourcePortion Empty => new ProductionResourcePortion {Type = string.Empty};
    }
}
