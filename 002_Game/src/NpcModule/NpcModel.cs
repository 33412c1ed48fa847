/*
 * Parses one NPC record from an untyped dictionary into readonly fields that NpcEntity copies into
 * an Npc. Each field is read by its key name through ParseUtil. The supplies map is built from two
 * parallel lists, one of keys and one of values.
 */
using System.Collections;
using Core;
using System.Collections.Generic;
using ModelService;
using ParseUtil = Core.ParseUtil;

namespace Game.NpcModule
{
    public struct NpcModel : IItemModel
    {
        public string Id => _id;

        public readonly string Name;
        public readonly string Description;
        public readonly string Avatar;
        public readonly string Industry;
        public readonly float EnvironmentalRequirements;
        public readonly float Relationship;
        public readonly float QuestUpdateFrequency;
        public readonly float SupplyRelationshipImpact;
        public readonly string[] QuestIdList;
        public readonly Dictionary<string, float> SuppliesList;

        /// <summary>
        /// Backing field for Id, so the parser can write to it through an out argument.
        /// </summary>
        private string _id;

        public NpcModel(IDictionary ht)
        {
            ParseUtil.TryGetValue(ht, "Id", out _id);
            ParseUtil.TryGetValue(ht, "Name", out Name);
            ParseUtil.TryGetValue(ht, "Description", out Description);
            ParseUtil.TryGetValue(ht, "Avatar", out Avatar);
            ParseUtil.TryGetValue(ht, "Industry", out Industry);
            ParseUtil.TryGetValue(ht, "EnvironmentalRequirements", out EnvironmentalRequirements);
            ParseUtil.TryGetValue(ht, "Relationship", out Relationship);
            ParseUtil.TryGetValue(ht, "QuestUpdateFrequency", out QuestUpdateFrequency);
            ParseUtil.TryGetValue(ht, "SupplyRelationshipImpact", out SupplyRelationshipImpact);
            ParseUtil.TryGetArray(ht, "QuestIdList", out QuestIdList);
            // The map is assembled from the SuppliesKeyList and SuppliesValueList entries, pairing
            // items by position, and is passed by ref rather than out.
            ParseUtil.TryGetDictionary(ht, "SuppliesKeyList", "SuppliesValueList", ref SuppliesList);
        }
    }
}
