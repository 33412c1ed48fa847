/*
 * Creates, restores and drives quests. CreateQuest and LoadQuest look up the quest model by id and
 * find the owner NPC in the NPC entity. They build a ResourcesQuest through the instantiator,
 * initialise it and record it in ActiveQuests, which SaveProgressCommand later walks. ApplyQuest
 * starts a quest, ties its countdown to the game time stat and announces it on
 * MessageBroker.Default. TakeRewards marks a quest Complete and credits the model's rewards to the
 * session currency.
 */
using System;
using System.Collections.Generic;
using EntityService;
using Game.NpcModule;
using Game.TimeManagement;
using ModelService;
using UniRx;
using Zenject;

namespace Game.QuestModule
{
    /// <summary>
    /// Published on MessageBroker.Default each time ApplyQuest starts a quest.
    /// </summary>
    public readonly struct QuestAppliedMessage
    {
        public readonly IQuest Quest;

        public QuestAppliedMessage(IQuest quest) => Quest = quest;
    }
    
    /// <summary>
    /// Published after TakeRewards has credited every reward in the quest's model.
    /// </summary>
    public readonly struct QuestRewardReceivedMessage
    {
        public readonly IQuest Quest;

        public QuestRewardReceivedMessage(IQuest quest) => Quest = quest;
    }
    
    public class QuestSystemEntity : IEntity, IDisposable
    {
        public string Guid => "QuestSystemEntity";
        /// <summary>
        /// Maps each created or loaded quest to its owner NPC. Adding to it raises the reactive add
        /// notification, and SaveProgressCommand saves every key, whatever the quest's status.
        /// </summary>
        public readonly ReactiveDictionary<IQuest, Npc> ActiveQuests = new();
        public readonly Dictionary<IQuest, Npc> QuestStorage = new();
        private readonly IInstantiator _instantiator;

        private readonly IModelStorage _modelStorage;
        private readonly EntityStorage _entityStorage;
        private readonly CompositeDisposable _disposable;

        private int _activeQuestsCount = 2;
        
        public QuestSystemEntity(IModelStorage modelStorage, EntityStorage entityStorage, IInstantiator instantiator)
        {
            _modelStorage = modelStorage;
            _entityStorage = entityStorage;
            _instantiator = instantiator;
            _disposable = new CompositeDisposable();
        }

        /// <summary>
        /// Builds a fresh quest. Every task starts at progress 0, the status is NotStarted, and
        /// EndTime is the model's Time in hours. The quest is listed in ActiveQuests but does not
        /// track anything until ApplyQuest is called.
        /// </summary>
        public IQuest CreateQuest(string questId)
        {
            var model = _modelStorage.GetItem<QuestModel>(questId);
            var npc = GetNpcById(model.NpcOwnerId);
            var quest = InstantiateQuest(model);
            // The model's own TaskList dictionary is handed over as the targets, not a copy of it.
            var toCompleteValue = model.TaskList;
            var progressCount = new Dictionary<string, int>();
            foreach (var task in model.TaskList)
                progressCount[task.Key] = 0;
            
            quest.Init(progressCount, toCompleteValue, QuestStatus.NotStarted, TimeSpan.FromHours(model.Time));
            ActiveQuests.Add(quest, npc);
            return quest;
        }
        
        /// <summary>
        /// Rebuilds a quest from saved data. Progress, status and remaining time come from the
        /// save, while the targets come from the current model. Only a quest saved as InProgress is
        /// applied again, which resubscribes it to resources and game time; a quest in any other
        /// status stays idle.
        /// </summary>
        public IQuest LoadQuest(QuestProgressData progressData)
        {
            var model = _modelStorage.GetItem<QuestModel>(progressData.QuestId);
            var npc = GetNpcById(model.NpcOwnerId);
            var quest = InstantiateQuest(model);
            quest.Init(progressData.ProgressValues, model.TaskList, progressData.Status , progressData.EndTime );
            ActiveQuests.Add(quest, npc);
            if (progressData.Status == QuestStatus.InProgress) ApplyQuest(quest);
            return quest;
        }

        /// <summary>
        /// Production, Ecology and Improvement all produce a ResourcesQuest. The model id is passed
        /// as the extra constructor argument, and the instantiator supplies the EntityStorage
        /// parameter. Any other QuestType throws.
        /// </summary>
        private IQuest InstantiateQuest(QuestModel questModel)
        {
            switch (questModel.QuestType)
            {
                case QuestType.Production:
                case QuestType.Ecology:
                case QuestType.Improvement:
                   return _instantiator.Instantiate<ResourcesQuest>(new object[]{questModel.Id});
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Npc GetNpcById(string npcId)
        {
            var npcDict = _entityStorage.GetSingleByType<Game.NpcModule.NpcEntity>().NpcDict;
            // The dictionary indexer throws KeyNotFoundException when no NPC has the model's owner
            // id, so every owner NPC must already be registered in the NPC entity.
            return npcDict[npcId];
        }

        /// <summary>
        /// Starts the quest and links its countdown to game time. UniRx checks the game_time_value
        /// stat each frame, and every change it sees makes the quest remove one minute from
        /// EndTime. The subscription is stored in the quest's own CompositeDisposable, so clearing
        /// that on completion or failure also stops the countdown.
        /// </summary>
        public void ApplyQuest(IQuest quest)
        {
            var timeEntity = _entityStorage.GetSingleByType<GameTimeEntity>();
            quest.ApplyQuest();
            timeEntity.Stats.Get("game_time_value", default(TimeSpan))
                .ObserveEveryValueChanged(stat => stat.Value)
                .Subscribe(a => quest.UpdateTime())
                .AddTo(quest.CompositeDisposable);
            MessageBroker.Default.Publish(new QuestAppliedMessage(quest));
        }

        /// <summary>
        /// Marks the quest Complete, then adds each reward count to the currency stat of the same
        /// key, which is read with a default of 0. For example, a reward of {coins: 50} raises
        /// coins by 50. It then publishes QuestRewardReceivedMessage.
        /// </summary>
        public void TakeRewards(IQuest quest)
        {
            quest.Claim();
            var questModel = _modelStorage.GetItem<QuestModel>(quest.Id);
            var sessionData = _entityStorage.GetSingleByType<SessionDataContainer>();
            foreach (var reward in questModel.RewardList)
            {
                sessionData.Currency.Get(reward.Key, 0)
                    .Add(reward.Value);
            }
            
            MessageBroker.Default.Publish(new QuestRewardReceivedMessage(quest));
            
        }

        /// <summary>
        /// Sets the quest to Failed, and its subscriptions are dropped; the quest itself stays in
        /// ActiveQuests, so it is still saved.
        /// </summary>
        public void FailQuest(IQuest quest)
        {
            quest.FailQuest();
        }

        /// <summary>
        /// Disposing the reactive dictionary ends its notification streams; QuestStorage is emptied
        /// and the shared disposable bag is released.
        /// </summary>
        public void Dispose()
        {
            ActiveQuests.Dispose();
            QuestStorage.Clear();
            _disposable.Dispose();
        }
    }
}
