/*
 * Opens the quest window, lists one button per active quest and shows the first quest's details. A
 * button click runs OnClick, which moves the highlight and replaces the child
 * QuestInfoWindowInteractor with one for the clicked quest and its NPC, then publishes
 * QuestOpenedMessage. The close button, a CloseAllModalWindowMessage or an outside call all reach
 * the guarded Dispose. Dispose returns the buttons to their pool and hides the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.NpcModule;
using UIService;
using ModelService;
using EntityService;
using InteractorService;
using UniRx;
using UnityEngine;

namespace Game.QuestModule
{
    public class QuestSelectionWindowInteractor : Interactor
    {
        private readonly IUIService _uiService;
        private readonly IModelStorage _modelStorage;
        private readonly CommandService.ICommandStorage _commandStorage;
        private readonly QuestButtonView.Factory _questButtonFactory;
        private readonly EntityService.EntityStorage _entityStorage;

        /// <summary>
        /// Guards Dispose, which can be reached from the close button, the broadcast message and
        /// the owner.
        /// </summary>
        private bool _isDisposed;
        private Interactor _questInteractor;
        private QuestButtonView _currentQuestButton;
        
        private List<QuestButtonView> _buttonsViewList = new();

        public QuestSelectionWindowInteractor(
            IUIService uiService,
            QuestButtonView.Factory questButtonFactory,
            EntityService.EntityStorage entityStorage,
            IModelStorage modelStorage,
            CommandService.ICommandStorage commandStorage)
        {
            _uiService = uiService;
            _questButtonFactory = questButtonFactory;
            _entityStorage = entityStorage;
            _modelStorage = modelStorage;
            _commandStorage = commandStorage;
        }

        public override void Init()
        {
            base.Init();
            var window = _uiService.Show<QuestWindow>();
            // "close" matches QuestWindow.CloseButtonKey.
            window.ButtonsProvider.Subscribe("close", Dispose);

            var questDict = _entityStorage.GetSingleByType<QuestSystemEntity>().ActiveQuests;
            
            var uiElementProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();

            foreach (var (quest, npc) in questDict)
            {
                var model = _modelStorage.GetItem<QuestModel>(quest.Id);

                var questButtonProtocol = new QuestButtonProtocol
                {
                    QuestName = model.Name, Parent = window.QuestButtonsContainer,
                    ClickCommand = new ReactiveCommand()
                };
                
                var questButton = _questButtonFactory.Create(questButtonProtocol);

                // Each button gets its own command, so its subscription holds the right quest and
                // NPC; the subscription ends with the interactor's disposables.
                questButtonProtocol.ClickCommand.Subscribe(_ => OnClick(questButton, quest, npc))
                    .AddTo(CompositeDisposable);
                
                // Registers the button's RectTransform under a key built from the quest id, so
                // other code can look up the button; the registration is undone with the
                // disposables.
                uiElementProviderCommand.RegisterRectProvider(UIProviderKeys.ToQuestButtonKey(quest.Id), questButton.GetComponent<RectTransform>())
                    .AddTo(CompositeDisposable);
                
                _buttonsViewList.Add(questButton);
            }

            // First() throws when there are no active quests, so the window needs at least one.
            // The buttons were added in the same enumeration order, so index 0 belongs to this
            // first entry.
            var (firstQuest, firstNpc) = questDict.First();
            OnClick(_buttonsViewList[0], firstQuest, firstNpc);

            MessageBroker.Default.Receive<CloseAllModalWindowMessage>().Subscribe(_ => Dispose())
                .AddTo(CompositeDisposable);
        }
        
        public void OnClick(QuestButtonView button, IQuest quest, Npc npc)
        {
            // The previous button goes to state 0 and the new one to 1, so only one stays
            // highlighted.
            _currentQuestButton?.SetSelected(0);
            _currentQuestButton = button;
            _currentQuestButton.SetSelected(1);
            
            // The old details interactor is disposed before the new one is added, so its button
            // subscriptions and resource views are released first.
            _questInteractor?.Dispose();
            _questInteractor = AddInteractor<QuestInfoWindowInteractor>(quest, npc);
            _questInteractor.Init();

            MessageBroker.Default.Publish(new QuestOpenedMessage(quest));
        }
        
        private void ClearButtons()
        {
            // Resets the highlight before buttons return to the pool, since OnSpawned does not set
            // the state and a reused button would keep it.
            _currentQuestButton?.SetSelected(0);
            
            foreach (var button in _buttonsViewList)
            {
                button.Dispose();
            }

            _buttonsViewList.Clear();
        }

        public override void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                
                ClearButtons();
                
                _uiService.Hide<QuestWindow>();
                
                base.Dispose();
            }
        }
    }
}
