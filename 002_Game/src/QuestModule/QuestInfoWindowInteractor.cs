/*
 * Drives the details pane of the quest window for one quest and its NPC. Init returns old resource
 * views, builds task rows with live progress and reward rows from the quest model, and fills the
 * customer info. It then follows the quest's status and remaining time through subscriptions held
 * in the interactor's composite disposable. Status picks the state index of the window's button
 * group and decides which button action is subscribed. The apply, claim and fail paths hand the
 * quest to QuestSystemEntity, and Dispose drops both button keys and returns the pooled views.
 */
using System;
using System.Collections.Generic;
using Services;
using UnityEngine;
using Game.NpcModule;
using Game.TimeManagement;
using LocalizationService;
using ModelService;
using UIService;
using UniRx;

namespace Game.QuestModule
{
    public class QuestInfoWindowInteractor : InteractorService.Interactor
    {
        private readonly IUIService _uiService;
        private readonly IModelStorage _modelStorage;
        private readonly QuestResourceView.Factory _resourceViewFactory;
        private readonly ISpriteAssetManager _spriteManager;
        private readonly EntityService.EntityStorage _entityStorage;
        /// <summary>
        /// The quest and NPC come in through AddInteractor from the selection interactor, so each
        /// instance serves exactly one quest.
        /// </summary>
        private readonly IQuest _currentQuest;
        private readonly Npc _currentNpc;
        private readonly ILocalization _localization;

        private GameTimeEntity _gameTimeEntity;
        private QuestSystemEntity _questSystemEntity;
        private QuestWindow _window;

        /// <summary>
        /// Every task and reward view spawned here, kept so ClearResourceViews can return them to
        /// their pool.
        /// </summary>
        private List<QuestResourceView> _resourceViewList = new();

        public QuestInfoWindowInteractor(
            IUIService uiService,
            IModelStorage modelStorage,
            QuestResourceView.Factory resourceViewFactory,
            ISpriteAssetManager spriteManager,
            EntityService.EntityStorage entityStorage,
            IQuest currentQuest,
            Npc currentNpc,
            ILocalization localization)
        {
            _uiService = uiService;
            _modelStorage = modelStorage;
            _resourceViewFactory = resourceViewFactory;
            _spriteManager = spriteManager;
            _entityStorage = entityStorage;
            _currentQuest = currentQuest;
            _currentNpc = currentNpc;
            _localization = localization;
        }

        public override void Init()
        {
            base.Init();
            
            // Returns any views left from an earlier Init before new ones are spawned, so running
            // Init again does not double the rows.
            ClearResourceViews();
            
            _window = _uiService.Get<QuestWindow>();
            _gameTimeEntity = _entityStorage.GetSingleByType<GameTimeEntity>();
            _questSystemEntity = _entityStorage.GetSingleByType<QuestSystemEntity>();

            var questModel = _modelStorage.GetItem<QuestModel>(_currentQuest.Id);
            
            CreateTaskViews();
            CreateRewardViews();

            var protocol = new QuestInfoProtocol
            {
                CustomerName = _currentNpc.Stats.Get<string>(Npc.Name).Value,
                Industry = _currentNpc.Stats.Get<string>(Npc.Industry).Value,
                Relationship = _currentNpc.Stats.Get<float>(Npc.Relationship).Value.ToString(),
                Avatar = _currentNpc.Stats.Get<Sprite>(Npc.Avatar).Value,
                QuestDescription = questModel.Description
            };
            _window.SetQuestInfo(protocol);
            
            // The current status is applied by hand, and the subscription skips the first emitted
            // value, so opening the window does not run SetQuestStatus twice.
            SetQuestStatus(_currentQuest.Status.Value);

            _currentQuest.Status.Skip(1).Subscribe(SetQuestStatus).AddTo(CompositeDisposable);
            // Each emitted remaining time refreshes the timer label and may fail the quest.
            _currentQuest.EndTime.Subscribe(UpdateTime).AddTo(CompositeDisposable);
        }
        
        private void ApplyQuest()
        {
            // Shows the in-progress state at once instead of waiting for the Status change to come
            // back.
            _window.SetQuestState(1);
            _questSystemEntity.ApplyQuest(_currentQuest);
        }

        /// <summary>
        /// Maps status to the window's state index: 0 not started, 1 in progress, 2 claim, 3
        /// complete, 4 failed. Only NotStarted and Claim subscribe a button action, and Dispose
        /// removes both keys.
        /// </summary>
        private void SetQuestStatus(QuestStatus status)
        {
            if (status == QuestStatus.NotStarted)
            {
                _window.SetQuestState(0);
                _window.ButtonsProvider.Subscribe(QuestWindow.ApplyButtonKey, ApplyQuest);
            }
            else if(status == QuestStatus.InProgress)
                _window.SetQuestState(1);
            else if(status == QuestStatus.Claim)
            {
                _window.SetQuestState(2);
                _window.ButtonsProvider.Subscribe(QuestWindow.ClaimButtonKey, CompleteAndGetRewards);
            }
            else if(status == QuestStatus.Complete)
                _window.SetQuestState(3);
            else if(status == QuestStatus.Failed)
                _window.SetQuestState(4);
        }
        
        private void UpdateTime(TimeSpan time)
        {
            // Whole days roll into the hour count, so 1 day, 2 hours and 5 minutes shows as 26:05.
            _window.UpdateTime($"{(int)time.TotalHours:00}:{time.Minutes:00}");
            // Only a quest in progress is failed when time runs out; one waiting to be claimed,
            // already complete or already failed keeps its status.
            if (time <= TimeSpan.Zero && _currentQuest.Status.Value == QuestStatus.InProgress)
            {
                // The window shows the failed state before FailQuest is called.
                _window.SetQuestState(4);
                
                _questSystemEntity.FailQuest(_currentQuest);
            }
        }

        private void UpdateProgressValue(QuestResourceView resourceView, int currentValue, int toCompleteValue)
        {
            // For example, 3 collected of 10 required shows as 3/10.
            resourceView.UpdateValue($"{currentValue}/{toCompleteValue}");
        }
        
        private void CompleteAndGetRewards()
        {
            _window.SetQuestState(3);
            _questSystemEntity.TakeRewards(_currentQuest);
        }

        private void CreateTaskViews()
        {
            // ToCompleteValue maps resource ids to required amounts. ProgressCount is indexed with
            // the same ids, so it must already hold every required id.
            var toCompleteValue = _currentQuest.ToCompleteValue;
            var progressValue = _currentQuest.ProgressCount;
            
            foreach (var (key, taskResourceValue) in toCompleteValue)
            {
                var protocol = new ResourceViewProtocol
                {
                    ResourceId = key,
                    ResourceIcon = _spriteManager.GetSprite(key),
                    TotalResourceValue = $"{progressValue[key]}/{taskResourceValue}",
                    Name = _localization.Get(LocalizationKeys.ToProductionResourceName(key))
                };
                
                var resourceView = _resourceViewFactory.Create(protocol);

                // Only replacements of this id's progress rewrite the row; the target amount
                // captured here stays fixed, and a newly added id raises no replace event.
                _currentQuest.ProgressCount.ObserveReplace().Where(x => x.Key == key).Subscribe(x => UpdateProgressValue(resourceView, x.NewValue, taskResourceValue))
                    .AddTo(CompositeDisposable);
                _window.SetTask(resourceView);

                _resourceViewList.Add(resourceView);
            }
        }

        private void CreateRewardViews()
        {
            // Reward rows are static: an amount of 5 shows as x5, and Name is left unset.
            var rewardValues = _modelStorage.GetItem<QuestModel>(_currentQuest.Id).RewardList;

            foreach (var (key, rewardResourceValue) in rewardValues)
            {
                var protocol = new ResourceViewProtocol
                {
                    ResourceId = key,
                    ResourceIcon = _spriteManager.GetSprite(key),
                    TotalResourceValue = $"x{rewardResourceValue}"
                };
                
                var resourceView = _resourceViewFactory.Create(protocol);

                _window.SetReward(resourceView);

                _resourceViewList.Add(resourceView);
            }
        }

        /// <summary>
        /// Each view goes back to its pool through Dispose; the list is then emptied so a second
        /// call does nothing.
        /// </summary>
        private void ClearResourceViews()
        {
            foreach (var resourceView in _resourceViewList)
            {
                resourceView.Dispose();
            }
            _resourceViewList.Clear();
        }

        public override void Dispose()
        {
            // Both keys are cleared because which one got subscribed depends on the statuses seen
            // while open.
            _window.ButtonsProvider.UnsubscribeAllListeners(QuestWindow.ApplyButtonKey);
            _window.ButtonsProvider.UnsubscribeAllListeners(QuestWindow.ClaimButtonKey);
            
            ClearResourceViews();
            
            base.Dispose();
        }
    }
}
