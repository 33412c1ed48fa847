/*
 * Storage capacity for each resource type, either parsed from parallel type and capacity lists or
 * built in code from portions.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using ModelService;

namespace Game
{
    public readonly struct StructureStorageModel : IItemModel
    {
        public readonly IReadOnlyDictionary<string, int> ResourcesCapacity;
        private readonly string _id;
        public string Id => _id;

        public StructureStorageModel(IDictionary ht)
        {
            ParseUtil.TryGetValue(ht, "Id", out _id);
            ParseUtil.TryGetArray(ht, "ResourceTypesList", out string[] resourceTypesList);
            ParseUtil.TryGetArray(ht, "CapacityList", out int[] capacityList);

            int index = 0;
            Dictionary<string, int> dictionary = new Dictionary<string, int>();
            // Entry i of the types list takes entry i of the capacity list. A repeated type keeps
            // its last capacity, and a capacity list shorter than the types list makes the
            // indexing throw.
            foreach (var resourceType in resourceTypesList)
            {
                dictionary[resourceType] = capacityList[index];
                index++;
            }

            ResourcesCapacity = dictionary;
        }

        public StructureStorageModel(
            string id,
            params ProductionResourcePortion[] resourcesCapacity)
        {
            _id = id;
            Dictionary<string, int> dictionary = new Dictionary<string, int>();
            foreach (var capacity in resourcesCapacity)
            {
                // Each portion's Volume becomes the capacity for its type, and the last portion
                // wins when a type repeats.
                dictionary[capacity.Type] = capacity.Volume;
            }

            ResourcesCapacity = dictionary;
        }
    }
}
