/*
 * Last wait of the tutorial: removes the DisableInstallationBreaks flag whose id is stored as
 * "disable_breaks_flag", finds the active quest whose Id matches "tutorial_quest_key" and moves to
 * the next stage when its status becomes Claim.
 */
using System;
using EntityService;
using Game.QuestModule;
using UniRx;
using UnityEngine;

namespace Game.Tutorial
{
    public class WaitForQuestCompletionState : TutorialState
    {
        public override bool CameraLockRequired => false;

        public WaitForQuestCompletionState(InjectProtocol injectProtocol, TutorialStateMachine stateMachine)
            : base(injectProtocol, stateMachine)
        {
        }

        protected override void OnEnter()
        {
            Flags.RemoveFlag<DisableInstallationBreaks>(Stats.Get<Guid>("disable_breaks_flag").Value);

            var questEntity = EntityStorage.GetSingleByType<QuestSystemEntity>();
            var trackingQuestId = Stats.Get<string>("tutorial_quest_key").Value;
            // Stops at the first match; if the quest is not among the active quests no
            // subscription is made and this state never advances by itself.
            foreach (var quest in questEntity.ActiveQuests.Keys)
            {
                if (quest.Id != trackingQuestId)
                    continue;

                quest.Status.Subscribe(OnTrackingQuestStatusChanged).AddTo(CompositeDisposable);
                break;
            }
        }

        private void OnTrackingQuestStatusChanged(QuestStatus status)
        {
            if (status == QuestStatus.Claim)
            {
                MoveNext();
            }
        }
    }
}
