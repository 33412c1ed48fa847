/*
 * Holds one NPC as a bag of stats keyed by the string constants below. NpcEntity fills those stats
 * from an NpcModel and stores each Npc under its model id, not under Guid.
 */
using UnityEngine;
using EntityService;

namespace Game.NpcModule
{
    public class Npc
    {
        public const string Id = "id";
        public const string Name = "name";
        public const string Description = "description";
        public const string Industry = "activity_field";
        public const string EnvironmentalRequirements = "environmental_requirements";
        public const string Avatar = "avatar";
        public const string Quests = "quests";
        public const string Relationship = "relationship";
        public const string SupplyRelationshipImpact = "supply_relationship_impact";
        public const string TaskUpdateFrequency = "task_update_frequency";
        public const string Supplies = "supplies";

        public readonly string Guid;
        public readonly EntityStats Stats;

        public Npc()
        {
            Stats = new();
        }
    }
}
