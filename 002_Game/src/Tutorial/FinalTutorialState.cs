/*
 * Runs the last tutorial step. The quest-giver character points the player at the quests button,
 * and QuestWindowOpenTutorialInteractor then walks them through opening the quest list and the
 * tutorial quest, with WaitForReceivingReward set. The interactor's callbacks move the hand and
 * highlight. Its completion shows a closing message whose continue action opens the win window and
 * advances the state machine.
 */
using Game;
using Game.Tutorial;
using DisplayProtocol = Game.Tutorial.TutorialStepInteractor.DisplayProtocol;

namespace Game.Tutorial
{
    using UnityEngine;
    using Game.UI;
    using UniRx;

    public class FinalTutorialState : TutorialState
    {
        private readonly string TutorialQuestId;
        private readonly UIService.IUIService _uiService;
        private readonly ModelService.IModelStorage _modelStorage;
        private readonly CommandService.ICommandStorage _commandStorage;

        public override bool CameraLockRequired => false;

        public FinalTutorialState(UIService.IUIService uiService, InjectProtocol injectProtocol, TutorialStateMachine stateMachine, ModelService.IModelStorage modelStorage, CommandService.ICommandStorage commandStorage) : base(injectProtocol, stateMachine)
        {
            TutorialQuestId = StateMachine.Stats.Get<string>("tutorial_quest_key").Value;
            _uiService = uiService;
            _modelStorage = modelStorage;
            _commandStorage = commandStorage;
        }

        protected override void OnEnter()
        {
            var getUiProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();

            // Rect of the quests button, used both as the highlight and as the hand position.
            var questsButtonRect = getUiProviderCommand.GetRectProvider("quests_button").GetRect();

            var firstProtocol = new DisplayProtocol
            {
                CharacterInfo = new UITutorialStepWindow.CharacterDisplayInfo
                {
                    CharacterName = Stats.Get<string>("tutorial_quest_npc_name").Value,
                    CharacterDescription = Stats.Get<string>("tutorial_quest_npc_description").Value,
                    CharacterPortrait = Stats.Get<Sprite>("tutorial_questor_sprite").Value,
                    UseComplexMode = true
                },
                Text = Localization.Get("final_tutorial_text_1"),
                HandAdviceInfo = new TutorialHandAdviceInfo(questsButtonRect.position),
                HighlightZone = questsButtonRect,
                PanelPosition = MessagePanelPosition.BottomCenter
            };

            ShowStep(firstProtocol);

            var questId = Stats.Get<string>("tutorial_quest_key").Value;

            // Each callback replaces the current step; OnCompleteAction leads to the closing
            // message.
            var directProtocol = new QuestWindowOpenTutorialInteractor.DirectInjectProtocol
            {
                RequiredQuestId = questId,
                OnQuestsListOpenAction = OnQuestsListOpen,
                OnSelectedQuestOpenedAction = OnSelectedQuestOpened,
                OnCompleteAction = ShowSecondMessage,
                WaitForReceivingReward = true
            };

            var interactor = AddInteractor<QuestWindowOpenTutorialInteractor>(directProtocol);
            interactor.Init();
        }

        private void OnQuestsListOpen(UpdateAdviceProtocol protocol)
        {
            // Hand and highlight only, without a message panel.
            var adviceProtocol = new DisplayProtocol
            {
                HandAdviceInfo = new TutorialHandAdviceInfo(protocol.ClickPosition),
                HighlightZone = protocol.HighlightRect,
                NoMessagePanel = true
            };

            ShowStep(adviceProtocol);
        }

        public void OnSelectedQuestOpened(UpdateAdviceProtocol protocol) 
        {
            // Shows only the hand, with neither a highlight nor a message panel.
            var adviceProtocol = new DisplayProtocol
            {
                HandAdviceInfo = new TutorialHandAdviceInfo(protocol.ClickPosition),
                NoHighlight = true,
                NoMessagePanel = true
            };

            ShowStep(adviceProtocol);
        }

        private void ShowSecondMessage()
        {
            var message = new DisplayProtocol
            {
                CharacterInfo = GetTutorialCharacterInfo(),
                Text = Localization.Get("final_tutorial_text_2"),
                ContinueAction = EndAction,
            };
            ShowStep(message);

            // Modal windows are closed after the closing message is shown.
            MessageBroker.Default.Publish(new CloseAllModalWindowMessage());
        }

        private void EndAction()
        {
            // The win window is shown before MoveNext advances the state machine.
            _uiService.Show<WinWindow.UIWinWindow>();
            MoveNext();
        }
    }
}
