/*
 * Walks the player through opening a given quest in stages. It waits for the quest's button,
 * reports its rect, waits for that quest to open, disables the quest window's close button and
 * reports the apply button. It then waits until the quest is applied, or its reward is received.
 * Each stage passes an UpdateAdviceProtocol to a callback from the caller, which draws the hand
 * and highlight. Init starts the async chain, Dispose cancels the shared token to end any pending
 * wait, and on success the interactor calls OnCompleteAction and disposes itself.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game.QuestModule;
using Game.Utils;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Tutorial
{
    public class QuestWindowOpenTutorialInteractor : InteractorService.Interactor
    {
        public struct DirectInjectProtocol
        {
            public Action<UpdateAdviceProtocol> OnQuestsListOpenAction;
            public Action<UpdateAdviceProtocol> OnSelectedQuestOpenedAction; 
            public Action OnCompleteAction;
            public string RequiredQuestId;
            /// <summary>
            /// Chooses the message that ends the last stage: QuestRewardReceivedMessage when true,
            /// QuestAppliedMessage otherwise.
            /// </summary>
            public bool WaitForReceivingReward;
        }

        private readonly CommandService.ICommandStorage _commandStorage;
        private readonly UIService.IUIService _uiService;

        /// <summary>
        /// One token source is shared by both async stages; Dispose cancels it and then disposes
        /// it.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly DirectInjectProtocol _protocol;

        private bool _isDisposed = false;
        private GetUiElementProviderCommand _getUiProviderCommand;

        public QuestWindowOpenTutorialInteractor(CommandService.ICommandStorage commandStorage,
            UIService.IUIService uiService,
            DirectInjectProtocol protocol)
        {
            _protocol = protocol;
            _commandStorage = commandStorage;
            _uiService = uiService;
        }

        public override void Init()
        {
            base.Init();
            _getUiProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();
            WaitForQuestsTabOpen().Forget();
        }

        public override void Dispose()
        {
            if (_isDisposed)
                return;
            
            _isDisposed = true;
            base.Dispose();
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }
        
        private async UniTask WaitForQuestsTabOpen()
        {
            CancellationToken token = _cancellationTokenSource.Token;
            string elementKey = UIProviderKeys.ToQuestButtonKey(_protocol.RequiredQuestId);
            // Waits until a rect provider for the quest button key exists or the token is
            // cancelled; a false result ends the chain with no callback.
            bool elementFound = await _getUiProviderCommand.TryAwaitRectProvider(elementKey, token);
            if (!elementFound || token.IsCancellationRequested) return; 
            
            Rect rect = _getUiProviderCommand.GetRectProvider(elementKey).GetRect();
            // The click point sits a quarter of the rect height below its position; e.g. position
            // (100,200) with height 40 gives (100,190).
            _protocol.OnQuestsListOpenAction?.Invoke(new UpdateAdviceProtocol()
            {
                ClickPosition = rect.position + 0.25f * rect.height * Vector2.down,
                HighlightRect = rect
            });
            // The next stage is chained fire-and-forget rather than awaited.
            WaitForQuestSelection().Forget();
        }
        
        private async UniTask WaitForQuestSelection()
        {
            bool questOpened = false;
            
            IDisposable subscription =
                MessageBroker.Default.Receive<QuestOpenedMessage>().Subscribe(msg =>
                {
                    // Each QuestOpenedMessage overwrites the flag, so it reflects the most
                    // recently opened quest when the wait polls it.
                    questOpened = msg.Quest.Id == _protocol.RequiredQuestId;
                });
            CancellationToken token = _cancellationTokenSource.Token;
            await UniTask.WaitUntil(() => questOpened || token.IsCancellationRequested);
            // Unsubscribed before the cancellation check, so the subscription is released on both
            // paths.
            subscription.Dispose(); 
            if (token.IsCancellationRequested) return;

            QuestWindow window = _uiService.Get<QuestWindow>();
            // The highlight covers the window's first child, while the hand points at the apply
            // button.
            Rect viewrect = (window.transform.GetChild(0) as RectTransform).GetRect();

            // Closing is blocked during this stage; disposing closeButtonSubscription turns the
            // close button back on.
            window.ButtonsProvider.Activate("close", false);
            IDisposable closeButtonSubscription = Disposable.Create(() => window.ButtonsProvider.Activate("close", true));
            
            Rect buttonRect = window.ButtonsProvider.GetButtonRect("apply").GetRect();
            _protocol.OnSelectedQuestOpenedAction?.Invoke(new UpdateAdviceProtocol()
            {
                ClickPosition = buttonRect.position + 0.25f * buttonRect.height * Vector2.down,
                HighlightRect = viewrect
            });
            bool ready = false;
            if (_protocol.WaitForReceivingReward)
            {
                // Reuses the variable, because the first subscription was already disposed.
                subscription = MessageBroker.Default.Receive<QuestRewardReceivedMessage>().Subscribe(msg =>
                {
                    ready = msg.Quest.Id == _protocol.RequiredQuestId;
                });
            }
            else
            {
                subscription = MessageBroker.Default.Receive<QuestAppliedMessage>().Subscribe(msg =>
                {
                    ready = msg.Quest.Id == _protocol.RequiredQuestId;
                });
            }
            
            await UniTask.WaitUntil(() => ready || token.IsCancellationRequested);
            subscription.Dispose();
            // The close button is restored before the cancellation check, so it comes back even if
            // the interactor is disposed mid-wait.
            closeButtonSubscription.Dispose();
            
            if (token.IsCancellationRequested) return;
         
           _protocol.OnCompleteAction?.Invoke();
           // Self-disposal after the callback; the _isDisposed guard makes a later Dispose by the
           // owner a no-op.
           Dispose();
        }
    }
}
