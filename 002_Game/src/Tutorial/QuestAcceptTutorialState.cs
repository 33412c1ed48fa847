/*
 * Introduces the tutorial quest. Entering creates the quest in the quest system, and then the
 * quest-giver character points from a fixed screen spot to the quests button.
 * QuestWindowOpenTutorialInteractor reports the player's progress through the quest list and the
 * quest window. Each report moves the hand and highlight without a message panel. On completion
 * the tutorial character's message is shown, modal windows are closed, and its continue action
 * advances the state machine.
 */
using Game;
using Game.Tutorial;
using DisplayProtocol = Game.Tutorial.TutorialStepInteractor.DisplayProtocol;

namespace Game.Tutorial
{
    using QuestModule;
    using UnityEngine;
    using Game.UI;
    using UniRx;
    using UI;

    public class QuestAcceptTutorialState : TutorialState
    {
        private readonly CommandService.ICommandStorage _commandStorage;
        private UITutorialStepWindow.CharacterDisplayInfo _buyerCharacterInfo;
        
        private readonly string RequiredQuestId;
        public override bool CameraLockRequired => false;

        public QuestAcceptTutorialState(InjectProtocol injectProtocol, TutorialStateMachine stateMachine, CommandService.ICommandStorage commandStorage) 
            : base(injectProtocol, stateMachine)
        {
            _commandStorage = commandStorage;
            // The quest key comes from the state machine stats and stays fixed for the life of the
            // state.
            RequiredQuestId = StateMachine.Stats.Get<string>("tutorial_quest_key").Value;
        }

        protected override void OnEnter()
        {
            var questEntity = EntityStorage.GetSingleByType<QuestSystemEntity>();

            // The quest is created before the hint and the interactor, so it already exists when
            // the player opens the list.
            questEntity.CreateQuest(RequiredQuestId);

            var sprite = StateMachine.Stats.Get<Sprite>("tutorial_questor_sprite").Value;
            var buyerText = Localization.Get("accept_quest_tutorial");
            var buyerName = StateMachine.Stats.Get<string>("tutorial_quest_npc_name").Value;
            var buyerDescription = StateMachine.Stats.Get<string>("tutorial_quest_npc_description").Value;

            var getUiProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();
            var questsButtonRect = getUiProviderCommand.GetRectProvider("quests_button").GetRect();

            _buyerCharacterInfo = new UITutorialStepWindow.CharacterDisplayInfo
            {
                UseComplexMode = true,
                CharacterPortrait = sprite,
                CharacterName = buyerName,
                CharacterDescription = buyerDescription
            };

            // Hand start point as a fraction of the screen: on a 1920x1080 screen this is (1344,
            // 432).
            var pointerPos = new Vector2(Screen.width * 0.7f, Screen.height* 0.4f);
            // The quests button position is the second point given to the hand advice.
            var showPosition = questsButtonRect.position;

            var firstMessage = new DisplayProtocol
            {
                CharacterInfo = _buyerCharacterInfo,
                HandAdviceInfo = new TutorialHandAdviceInfo(pointerPos, showPosition),
                HighlightZone = questsButtonRect,
                PanelPosition = MessagePanelPosition.BottomCenter,
                Text = buyerText
            };
            ShowStep(firstMessage);

            // No WaitForReceivingReward is set here, unlike the final tutorial state.
            var protocol = new QuestWindowOpenTutorialInteractor.DirectInjectProtocol {
                RequiredQuestId = RequiredQuestId,
                OnQuestsListOpenAction = OnQuestsListOpen,
                OnSelectedQuestOpenedAction = OnSelectedQuestOpened,
                OnCompleteAction = OnComplete
            };

            var interactor = AddInteractor<QuestWindowOpenTutorialInteractor>(protocol);
            interactor.Init();
        }

        private void OnQuestsListOpen(UpdateAdviceProtocol protocol)
        {
            var adviceProtocol = new DisplayProtocol
            {
                HandAdviceInfo = new TutorialHandAdviceInfo(protocol.ClickPosition),
                HighlightZone = protocol.HighlightRect,
                NoMessagePanel = true
            };

            ShowStep(adviceProtocol);
        }

        /// <summary>
        /// Unlike the final state's version, this keeps the highlight rect reported by the
        /// interactor.
        /// </summary>
        public void OnSelectedQuestOpened(UpdateAdviceProtocol protocol)
        {
            var adviceProtocol = new DisplayProtocol
            {
                HandAdviceInfo = new TutorialHandAdviceInfo(protocol.ClickPosition),                
                HighlightZone = protocol.HighlightRect,
                NoMessagePanel = true
            };

            ShowStep(adviceProtocol);
        }

        public void OnComplete()
        {
            var adviceProtocol = new DisplayProtocol
            {
                CharacterInfo = GetTutorialCharacterInfo(),
                PanelPosition = MessagePanelPosition.BottomCenter,
                Text = Localization.Get("accept_quest_tutorial_2"),
                ContinueAction = MoveNext,
            };
            ShowStep(adviceProtocol);

            // Modal windows close once the message is shown; MoveNext waits for the player to
            // continue.
            MessageBroker.Default.Publish(new CloseAllModalWindowMessage());
        }
    }
}
