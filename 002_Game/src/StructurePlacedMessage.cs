/*
 * Read-only message that carries the structure entity that was just placed.
 */
namespace Game
{
    public readonly struct StructurePlacedMessage
    {
        public readonly StructureEntity StructureEntity;

        public StructurePlacedMessage(StructureEntity structureEntity) => 
            StructureEntity = structureEntity;
    }
}
