/*
 * A quest that is finished by holding enough of certain resources. Init has to run first, because
 * it creates the progress dictionary and the reactive properties. ApplyQuest sets the status to
 * InProgress and subscribes to each target resource's session value. Every reported value is
 * stored as progress, and then all targets are checked. Once every target is met, the status
 * becomes Claim and all subscriptions are cleared. Claim later sets Complete, and FailQuest sets
 * Failed.
 */
using System;
using System.Collections.Generic;
using EntityService;
using UniRx;

namespace Game.QuestModule
{
    public class ResourcesQuest : IQuest
    {
        private readonly EntityStorage _entityStorage;

        public string Id { get; }
        private ReactiveDictionary<string, int> _collectedResources;

        public IReadOnlyReactiveDictionary<string, int> ProgressCount => _collectedResources;
        public Dictionary<string, int> ToCompleteValue { get; private set; }
        public ReactiveProperty<TimeSpan> EndTime { get; private set; }
        public ReactiveProperty<QuestStatus> Status { get; private set; }
        public QuestType QuestType { get; private set; }
        /// <summary>
        /// Subtracts one fixed minute on each call, however much game time has passed; for example,
        /// 03:00:00 becomes 02:59:00.
        /// </summary>
        public void UpdateTime()
        {
            EndTime.Value -= TimeSpan.FromMinutes(1);
        }
        /// <summary>
        /// Holds the resource and game-time subscriptions. UniRx's Clear disposes them but leaves
        /// the bag usable, so later subscriptions can still be added to it.
        /// </summary>
        public CompositeDisposable CompositeDisposable { get; } = new();

        public ResourcesQuest(string id, EntityStorage entityStorage)
        {
            Id = id;
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// Progress is copied into a new reactive dictionary, so the caller's dictionary is left
        /// untouched, while the targets are kept by reference. Status and EndTime get new reactive
        /// properties here, so anyone subscribed to earlier instances stops getting updates.
        /// </summary>
        public void Init(Dictionary<string, int> progressCount, Dictionary<string, int> toCompleteValue,
            QuestStatus status, TimeSpan endTime)
        {
            _collectedResources = new(progressCount);
            ToCompleteValue = toCompleteValue;
            Status = new ReactiveProperty<QuestStatus>(status);
            EndTime = new ReactiveProperty<TimeSpan>(endTime);
        }

        public void ApplyQuest()
        {
            Status.Value = QuestStatus.InProgress;
            var session = _entityStorage.GetSingleByType<SessionDataContainer>();
            foreach (var toComplete in ToCompleteValue.Keys)
            {
                var cachedKey = toComplete;
                // Adds one subscription per target key, and each callback reports its own key
                // together with the resource's value.
                session.SubscribeToResourceValue(cachedKey, (volume) => OnResourcesCountChanged(cachedKey, volume)).AddTo(CompositeDisposable);
            }
        }
        
        public void FailQuest()
        {
            Status.Value = QuestStatus.Failed;
            CompositeDisposable.Clear();
            
        }

        public void Claim()
        {
            Status.Value = QuestStatus.Complete;
        }

        /// <summary>
        /// Progress holds the current stock of each resource, not an amount collected since the
        /// quest started. Example: targets {wood: 10, stone: 5} with progress wood 10 and stone 4.
        /// A stone value of 5 sets stone to 5, every target is met, the status becomes Claim and
        /// tracking stops. A value below the target leaves the quest InProgress.
        /// </summary>
        public void OnResourcesCountChanged(string resourceName, int resourceValue)
        {
            if (ToCompleteValue.ContainsKey(resourceName))
            {
                _collectedResources[resourceName] = resourceValue;
            }

            var isQuestComplete = true;
            foreach (var kvp in ToCompleteValue)
            {
                // Looks up every target key in the progress dictionary, which needs a progress
                // entry for each target key.
                if (ProgressCount[kvp.Key] < kvp.Value)
                {
                    isQuestComplete = false;
                    break;
                }
            }

            if (isQuestComplete)
            {
                Status.Value = QuestStatus.Claim;
                CompositeDisposable.Clear();
            }
        }

        public void Clear()
        {
            CompositeDisposable.Clear();
        }
    }
}
