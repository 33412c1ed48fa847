/*
 * Holds immutable structure data: grid size, category, construction and repair times, construction
 * cost and energy consumption. The values are either read from a dictionary by member name or
 * passed in directly.
 */
using System.Collections;
using Core;
using ModelService;
using UnityEngine;

namespace Game
{
    public readonly struct StructureModel : IItemModel
    {
        public string Id => _id;
        public readonly Vector2Int Size;
        public readonly string Category;
        public readonly float RepairTime;
        public readonly float ConstructionTime;
        public readonly int ConstructionCost;
        public readonly int EnergyConsumption;

        private readonly string _id;

        public StructureModel(IDictionary ht)
        {
            // Keys come from nameof, so renaming a member changes the dictionary key that is read
            // for it.
            ParseUtil.TryGetValue(ht, nameof(Id), out _id);
            ParseUtil.TryGetValue(ht, nameof(Size), out Size);
            ParseUtil.TryGetValue(ht, nameof(Category), out Category);
            ParseUtil.TryGetValue(ht, nameof(ConstructionTime), out ConstructionTime);
            ParseUtil.TryGetValue(ht, nameof(RepairTime), out RepairTime);
            ParseUtil.TryGetValue(ht, nameof(ConstructionCost), out ConstructionCost);
            ParseUtil.TryGetValue(ht, nameof(EnergyConsumption), out EnergyConsumption);
        }

        /// <summary>
        /// When built directly, only the id, size and category are required, and the other values
        /// fall back to the listed defaults.
        /// </summary>
        public StructureModel(string id, Vector2Int size, string category, float constructionTime = 2, float repairTime = 1, int constructionCost = 1, int energyConsumption = 1)
        {
            _id = id;
            Size = size;
            Category = category;
            ConstructionTime = constructionTime;
            RepairTime = repairTime;
            ConstructionCost = constructionCost;
            EnergyConsumption = energyConsumption;
        }
    }
}
