/*
 * Entity with a fixed Guid that holds a count and a list of structure entities; the constructor
 * creates the list empty.
 */
using System.Collections.Generic;
using EntityService;

namespace Game
{
    public class ChainConstructionEntity : IEntity
    {
        public int Count;
        public List<StructureEntity> StructureEntities;

        public string Guid { get => "ChainConstructionEntity"; }
        public ChainConstructionEntity()
        {
            StructureEntities = new List<StructureEntity>();
        }
    }
}
