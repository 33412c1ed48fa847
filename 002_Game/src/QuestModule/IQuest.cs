/*
 * Defines what the quest system and save code need from a quest: reactive progress per task key,
 * target counts, remaining time and status, along with the calls that move it through its
 * lifecycle and a bag that holds its subscriptions.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace Game.QuestModule
{
    public interface IQuest
    {
        string Id { get; }
        IReadOnlyReactiveDictionary<string, int> ProgressCount { get; }
        Dictionary<string, int> ToCompleteValue { get; }
        ReactiveProperty<TimeSpan> EndTime { get; }

        void ApplyQuest();
        
        void FailQuest();

        void Claim();

        void Clear();

        ReactiveProperty<QuestStatus> Status { get; }

        CompositeDisposable CompositeDisposable {get;}

        void UpdateTime();

        /// <summary>
        /// The interface body is empty, so an implementing class supplies its own Init, which sets
        /// up the reactive members above.
        /// </summary>
        public void Init(Dictionary<string, int> progressCount, Dictionary<string, int> toCompleteValue,
            QuestStatus status, TimeSpan endTime)
        {
        }
    }
}
