/*
 * Builds the NPC roster. Init reads every NpcModel from model storage, copies its fields into a
 * new Npc's stats, turns the avatar name into a sprite through the sprite manager, and stores the
 * Npc under the model id. Dispose empties the dictionary.
 */
using System.Collections.Generic;
using ModelService;
using EntityService;
using Services;

namespace Game.NpcModule
{
    public class NpcEntity : IInitializableEntity
    {
        public string Guid => nameof(NpcEntity);
        public Dictionary<string, Npc> NpcDict { get; private set; } = new();

        private readonly IModelStorage _modelStorage;
        private readonly ISpriteAssetManager _spriteManager;

        public NpcEntity(
            IModelStorage modelStorage,
            ISpriteAssetManager spriteManager)
        {
            _modelStorage = modelStorage;
            _spriteManager = spriteManager;
        }

        public void Init()
        {
            var npcModelList = _modelStorage.GetAllItems<NpcModel>();

            foreach (var npcModel in npcModelList)
            {
                Npc npc = new();
                npc.Stats.Set(Npc.Id, npcModel.Id);
                npc.Stats.Set(Npc.Name, npcModel.Name);
                npc.Stats.Set(Npc.Description, npcModel.Description);
                npc.Stats.Set(Npc.EnvironmentalRequirements, npcModel.EnvironmentalRequirements);
                npc.Stats.Set(Npc.Industry, npcModel.Industry);
                var avatar = _spriteManager.GetSprite(npcModel.Avatar);
                npc.Stats.Set(Npc.Avatar, avatar);
                npc.Stats.Set(Npc.Relationship, npcModel.Relationship);
                npc.Stats.Set(Npc.SupplyRelationshipImpact, npcModel.SupplyRelationshipImpact);
                // The stat keyed TaskUpdateFrequency is filled from the model's
                // QuestUpdateFrequency.
                npc.Stats.Set(Npc.TaskUpdateFrequency, npcModel.QuestUpdateFrequency);
                npc.Stats.Set(Npc.Supplies, npcModel.SuppliesList);

                // Dictionary.Add throws on a repeated id, so two models sharing an id stop Init
                // partway through the list.
                NpcDict.Add(npcModel.Id, npc);
            }
        }
        
        public void Dispose()
        {
            // Clear keeps the same dictionary instance, so references handed out earlier see it
            // empty.
            NpcDict.Clear();
        }
    }
}
