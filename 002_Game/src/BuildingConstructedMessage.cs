/*
 * Immutable value that carries one ModularStructure reference, fixed by its constructor.
 */
namespace Game
{
    public readonly struct BuildingConstructedMessage
    {
        public readonly ModularStructure Structure;

        public BuildingConstructedMessage(ModularStructure structure) => Structure = structure;
    }
}
