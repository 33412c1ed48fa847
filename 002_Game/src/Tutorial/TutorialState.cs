/*
 * Base class for tutorial steps run by TutorialStateMachine. Enter subscribes to the pause flag,
 * waits while the game is paused, restores normal time speed, closes modal windows and only then
 * calls the subclass's OnEnter. Subclasses show UI through ShowStep and ShowClickAtPoint, which
 * replace the current step interactor and track the hand window so pause changes can hide and
 * re-show it. Exit hides the hand, removes the interactor and cancels TokenSource so pending waits
 * stop. MoveNext and MoveBack leave the choice of the next state to the machine.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using EntityService;
using Game.TimeManagement;
using Game.Utils;
using LocalizationService;
using Services;
using StateMachineService;
using UIService;
using UniRx;
using UnityEngine;

namespace Game.Tutorial
{
    public abstract class TutorialState : State
    {
        /// <summary>
        /// Groups the services every tutorial state needs, so subclass constructors pass them to
        /// the base as one argument.
        /// </summary>
        public readonly struct InjectProtocol
        {
            public readonly IUIService UiService;
            public readonly ILocalization Localization;
            public readonly ISpriteAssetManager SpriteManager;
            public readonly IFlagsManager Flags;
            public readonly EntityStorage EntityStorage;

            public InjectProtocol(IUIService uiService, ILocalization localization, ISpriteAssetManager spriteAssetManager, IFlagsManager flagsManager, EntityStorage entityStorage)
            {
                UiService = uiService;
                Localization = localization;
                SpriteManager = spriteAssetManager;
                Flags = flagsManager;
                EntityStorage = entityStorage;
            }
        }

        protected readonly IUIService UiService;
        protected readonly ILocalization Localization;
        protected readonly ISpriteAssetManager SpriteManager;
        protected readonly TutorialStateMachine StateMachine;
        protected readonly EntityStorage EntityStorage;
        protected readonly IFlagsManager Flags;

        /// <summary>
        /// Set by ShowStep and nulled by StopAdviceInteractor; null means no step is displayed, and
        /// StopAdviceInteractor relies on that to skip the removal.
        /// </summary>
        private TutorialStepInteractor _currentInteractor;

        /// <summary>
        /// Read by TutorialStateMachine right after each Next or Back to decide whether camera
        /// controls are blocked during this state.
        /// </summary>
        public abstract bool CameraLockRequired { get; }

        protected abstract void OnEnter();

        protected EntityStats Stats => StateMachine.Stats;
        /// <summary>
        /// A new source is made on every Enter and is cancelled and disposed in Exit, so subclasses
        /// should use its token only between the two.
        /// </summary>
        protected CancellationTokenSource TokenSource { get; private set; }

        /// <summary>
        /// True only while this state itself shows the hand via ShowClickAtPoint, so HideHand and
        /// pause handling touch the hand window only then.
        /// </summary>
        private bool _handIsShown = false;
        /// <summary>
        /// Written by the PauseFlag subscription, which is made before Enter reads this field, so a
        /// value delivered on subscribing decides whether Enter waits.
        /// </summary>
        private bool _isGamePaused = false;

        public TutorialState(InjectProtocol injectProtocol, TutorialStateMachine stateMachine)
        {
            UiService = injectProtocol.UiService;
            Localization = injectProtocol.Localization;
            SpriteManager = injectProtocol.SpriteManager;
            EntityStorage = injectProtocol.EntityStorage;
            Flags = injectProtocol.Flags;
            StateMachine = stateMachine;
        }

        /// <summary>
        /// async void: the caller is not awaiting it, so at the first await control returns to the
        /// machine and OnEnter may run frames after the state change.
        /// </summary>
        public override async void Enter(params object[] args)
        {
            TokenSource = new CancellationTokenSource();

            Flags.GetOrCreateFlagReactiveProperty<PauseFlag>()
                .Subscribe(OnPauseStateChanged)
                .AddTo(CompositeDisposable);

            var token = TokenSource.Token;

            // A paused game waits here until it is unpaused; otherwise the state goes straight on.
            if (_isGamePaused)
                await UniTask.WaitUntil(() => !_isGamePaused || token.IsCancellationRequested, PlayerLoopTiming.Update);

            // Exit cancels the token; this check keeps OnEnter from running for a state that was
            // left while it waited for unpause.
            if (token.IsCancellationRequested)
                return;

            EntityStorage.GetSingleByType<ITimeController>().SetNormalTimeSpeed();
            MessageBroker.Default.Publish(new CloseAllModalWindowMessage());
            OnEnter();
        }

        /// <summary>
        /// Cancelling after the UI cleanup ends any Enter still waiting on the pause and any
        /// subclass wait built on TokenSource.
        /// </summary>
        public override void Exit()
        {
            Clear();

            HideHand();
            StopAdviceInteractor();
            TokenSource.Cancel();
            TokenSource.Dispose();
        }

        /// <summary>
        /// Hand and previous interactor are removed first so only the new step's windows stay; Init
        /// must follow AddInteractor for the window to appear.
        /// </summary>
        protected void ShowStep(TutorialStepInteractor.DisplayProtocol protocol)
        {
            HideHand();
            StopAdviceInteractor();
            _currentInteractor = AddInteractor<TutorialStepInteractor>(protocol);
            _currentInteractor.Init();
        }

        /// <summary>
        /// Pass false to keep the current step panel and put the hand on top of it instead of
        /// replacing the step.
        /// </summary>
        protected void ShowClickAtPoint(Vector3 screenPos, bool stopAdviceInteractor = true)
        {
            if (stopAdviceInteractor)
                StopAdviceInteractor();
            _handIsShown = true;
            UiService.Show<UITutorialHandWindow>().ShowClickAtPoint(screenPos);
        }

        protected void StopAdviceInteractor()
        {
            if (_currentInteractor != null)
            {
                RemoveInteractor<TutorialStepInteractor>();
                _currentInteractor = null;
            }
        }

        protected virtual void MoveNext() => StateMachine.Next();

        protected virtual void MoveBack() => StateMachine.Back();

        protected void HideHand()
        {
            if (_handIsShown)
            {
                UiService.Hide<UITutorialHandWindow>();
                _handIsShown = false;
            }
        }

        /// <summary>
        /// Reads the named zone from the step window fetched through UiService.Get.
        /// </summary>
        protected Rect GetRestrictionZoneRect(string key) =>
            UiService.Get<UITutorialStepWindow>().GetRestrictionZone(key).GetRect();

        /// <summary>
        /// Builds the instructor header from the sprite, name and description that
        /// TutorialStateMachine.PrepareTutorialData stores in Stats.
        /// </summary>
        protected UITutorialStepWindow.CharacterDisplayInfo GetTutorialCharacterInfo() => new UITutorialStepWindow.CharacterDisplayInfo()
        {
            UseComplexMode = true,
            CharacterPortrait = Stats.Get<Sprite>("tutorial_instructor_sprite").Value,
            CharacterName = Stats.Get<string>("tutorial_instructor_name").Value,
            CharacterDescription = Stats.Get<string>("tutorial_instructor_description").Value,
        };

        /// <summary>
        /// Only a hand shown by this state is hidden on pause and shown again on resume; the step
        /// window is left to its interactor.
        /// </summary>
        private void OnPauseStateChanged(bool isPaused)
        {
            _isGamePaused = isPaused;

            if (!_isGamePaused)
            {
                if (_handIsShown)
                    UiService.Show<UITutorialHandWindow>();
            }
            else
            {
                if (_handIsShown)
                    UiService.Hide<UITutorialHandWindow>();
            }
        }
    }
}
