/*
 * Displays one tutorial step. Init shows the step window on top, fills or hides its message panel,
 * sets or stops the highlight mask, optionally shows the hand window with a click or swipe hint,
 * and adds an ImportantWindowFocusFlag kept with its subscriptions. The window's close command
 * runs the step's ContinueAction. A pause hides both windows and resuming shows them again and
 * replays the hand hint. TutorialState creates one instance per step with ShowStep and removes it
 * before the next; Dispose hides its windows.
 */
using System;
using Game.Utils;
using InteractorService;
using Services;
using UIService;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Tutorial
{
    public class TutorialStepInteractor : Interactor
    {
        /// <summary>
        /// Fields left unset keep defaults: NoHighlight false means a mask is set up from
        /// HighlightZone even if it is an empty Rect, and a null ContinueAction hides the continue
        /// button.
        /// </summary>
        public struct DisplayProtocol
        {
            public string Text;
            public UITutorialStepWindow.CharacterDisplayInfo CharacterInfo;
            public Action ContinueAction;
            public Rect HighlightZone;
            public TutorialHandAdviceInfo HandAdviceInfo;
            public bool NoHighlight;
            public bool NoMessagePanel;
            public MessagePanelPosition PanelPosition;
        }
        
        private readonly DisplayProtocol _activeProtocol;
        private readonly IUIService _uiService;
        private readonly IFlagsManager _flags;

        /// <summary>
        /// True only if this interactor showed the hand, so Dispose and pause handling leave a hand
        /// shown by the state alone.
        /// </summary>
        private bool _handEnabled = false;
        
        public TutorialStepInteractor(
            IUIService uiService,
            IFlagsManager flags,
            DisplayProtocol protocol)
        {
            _uiService = uiService;
            _activeProtocol = protocol;
            _flags = flags;
        }
        
        public override void Init()
        {
            base.Init();

            _flags.GetOrCreateFlagReactiveProperty<PauseFlag>()
                .Subscribe(OnPauseStateChanged)
                .AddTo(CompositeDisposable);
            
            var window = _uiService.Show<UITutorialStepWindow>();
            // In Unity UI the last sibling draws above its siblings, keeping the step window over
            // other windows under the same parent.
            window.transform.SetAsLastSibling();
            // The close command is the only path to ContinueAction.
            window.CloseCommand.Subscribe(_ => OnCloseButtonClicked()).AddTo(CompositeDisposable);
            window.SetMessagePanelVisibility(!_activeProtocol.NoMessagePanel);
            if (!_activeProtocol.NoMessagePanel)
            {
                window.SetCharacterInfo(_activeProtocol.CharacterInfo);
                window.SetText(_activeProtocol.Text);
                window.SetContinueButtonVisibility(_activeProtocol.ContinueAction != null);
                window.PositionMessagePanel(_activeProtocol.PanelPosition);
            }

            if (!_activeProtocol.NoHighlight)
                window.SetupHighlightMask(_activeProtocol.HighlightZone);
            else
                window.StopHighlight();

            var adviceInfo = _activeProtocol.HandAdviceInfo;
            if (adviceInfo.IsActive)
            {
                var handWindow = _uiService.Show<UITutorialHandWindow>();
                // A behaviour other than Click or Swap shows the hand window without a hint but
                // still marks it as enabled.
                switch (adviceInfo.Behaviour)
                {
                    case TutorialHandBehaviourType.Click:
                        handWindow.ShowClickAtPoint(adviceInfo.StartPosition);
                        break;
                    case TutorialHandBehaviourType.Swap:
                        handWindow.ShowSwapAction(adviceInfo.StartPosition, adviceInfo.EndPosition);
                        break;
                }
                _handEnabled = true;
                handWindow.transform.SetAsLastSibling();
            }

            // The flag handle goes into CompositeDisposable with the subscriptions, so it lives as
            // long as the step.
            _flags.AddTemporalFlag<ImportantWindowFocusFlag>().AddTo(CompositeDisposable);
        }

        public override void Dispose()
        {
            base.Dispose();
            
            _uiService.Hide<UITutorialStepWindow>();
            if (_handEnabled)
                _uiService.Hide<UITutorialHandWindow>();
        }

        private void OnCloseButtonClicked()
        {
            _activeProtocol.ContinueAction?.Invoke();
        }

        private void OnPauseStateChanged(bool isPaused)
        {
            if (isPaused)
            {
                _uiService.Hide<UITutorialStepWindow>();
                if (_handEnabled)
                    _uiService.Hide<UITutorialHandWindow>();
            }
            else
            {
                _uiService.Show<UITutorialStepWindow>();
                // Hiding killed the hand's tween and switched the hand off, so its advice is
                // shown anew.
                var adviceInfo = _activeProtocol.HandAdviceInfo;
                // Both replays start from StartPosition; only Swap also uses EndPosition.
                if (_handEnabled && adviceInfo.Behaviour == TutorialHandBehaviourType.Swap)
                    _uiService.Show<UITutorialHandWindow>().ShowSwapAction(adviceInfo.StartPosition, adviceInfo.EndPosition);
                else if (_handEnabled)
                    _uiService.Show<UITutorialHandWindow>().ShowClickAtPoint(adviceInfo.StartPosition);
            }
        }
    }
}
