/*
 * Guides the player through assigning a worker to the tutorial building as a chain of async steps
 * sharing _cancellationTokenSource. After the building stored as "constructed_building" is built,
 * it shows a swipe from mid-screen to the workshifts button, then polls for the first scheduled
 * worker's plank and add button, points at the add button, waits for the building's selector and
 * points at it. A SchedulesChanged event then closes modal windows, the camera follows the worker
 * until it is working, and a final message continues with MoveNext. Each step starts the next with
 * Forget and checks the token, and a ShiftChangedMessage restarts the chain through Exit and
 * Enter.
 */
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using EntityService;
using Game.Systems;
using Game.Units;
using Game.UI;
using Game.WorkShift;
using UniRx;
using UnityEngine;

namespace Game.Tutorial
{
    public class WorkShiftTutorialState : TutorialState
    {
        private readonly CommandService.ICommandStorage _commandStorage;
        private GetUiElementProviderCommand _getUiProviderCommand;
        /// <summary>
        /// Separate from the base TokenSource; created on every OnEnter and cancelled and disposed
        /// in Exit.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private WorkShiftEntity _schedulesEntity;
        private UnitEntity _trackingWorker;

        public override bool CameraLockRequired => true;
        private ModularStructure TargetBuilding => Stats.Get<ModularStructure>("constructed_building").Value;
        
        public WorkShiftTutorialState(
            InjectProtocol injectProtocol, 
            TutorialStateMachine stateMachine,
            CommandService.ICommandStorage commandStorage) 
            : base(injectProtocol, stateMachine)
        {
            _commandStorage = commandStorage;
        }

        /// <summary>
        /// async void: base Enter calls OnEnter without awaiting, so the rest runs over later
        /// frames.
        /// </summary>
        protected override async void OnEnter()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            
            // Captured locally so the wait checks this entry's source rather than one created by a
            // later restart.
            var tokenSource = _cancellationTokenSource;
            var targetBuilding = TargetBuilding;
            if (!targetBuilding.IsConstructed)
                await UniTask.WaitUntil(() => targetBuilding.IsConstructed || tokenSource.IsCancellationRequested);
            if (tokenSource.IsCancellationRequested)
                return;

            _getUiProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();
            var shiftButtonRect = _getUiProviderCommand.GetRectProvider("workshifts_button").GetRect();
            // 30% of screen width and 40% of height, e.g. (576, 432) on a 1920x1080 screen.
            var startSwapPosition = new Vector2(Screen.width * 0.3f, Screen.height * 0.4f);
            var endSwapPosition = shiftButtonRect.position;
            
            ShowStep(new TutorialStepInteractor.DisplayProtocol
            {
                CharacterInfo = GetTutorialCharacterInfo(),
                HandAdviceInfo = new TutorialHandAdviceInfo(startSwapPosition, endSwapPosition),
                HighlightZone = shiftButtonRect,
                Text = Localization.Get("workshift_tutorial_advice_1"),
            });

            WaitForWorkshiftWindowOpened().Forget();
            // Exit and Enter restart the state from the first step with new token sources,
            // cancelling the old chain.
            MessageBroker.Default.Receive<ShiftChangedMessage>()
                .Subscribe(_ =>
                {
                    Exit();
                    Enter();
                })
                .AddTo(CompositeDisposable);
        }

        public override void Exit()
        {
            base.Exit();
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }
        
        private async UniTask WaitForWorkshiftWindowOpened()
        {
            _schedulesEntity = EntityStorage.GetSingleByType<WorkShiftEntity>();
            var schedules = _schedulesEntity.GetCurrentSchedule();
            // First() throws on an empty schedule; the tracked worker is simply the first key.
            _trackingWorker = schedules.Keys.First();
            
            var plankKey = UIProviderKeys.ToWorkerShiftViewKey(_trackingWorker.Guid);
            var addButtonKey = UIProviderKeys.ToWorkshiftAddButtonKey(_trackingWorker.Guid);
            
            // The full guid forms are used for EntityStorage lookups, while the short keys go to
            // GetRectProvider.
            var fullPlankKey = IRectDataProvider.FormProviderGuid(plankKey);
            var fullAddButtonKey = IRectDataProvider.FormProviderGuid(addButtonKey);
            var token = _cancellationTokenSource.Token;
            
            bool keepWaiting;
            // Polls every frame; both flags are read before the yield, so the loop ends one frame
            // after both entities appear.
            do
            {
                var plankFound = EntityStorage.HasByGuid(fullPlankKey);
                var addButtonFound = EntityStorage.HasByGuid(fullAddButtonKey);
                await UniTask.Yield();
                keepWaiting = !(plankFound && addButtonFound) && !token.IsCancellationRequested;
            }
            while (keepWaiting);
            if (token.IsCancellationRequested)
                return;
            
            var clickPosition = _getUiProviderCommand.GetRectProvider(addButtonKey).GetRect().position;

            ShowStep(new TutorialStepInteractor.DisplayProtocol
            {
                HandAdviceInfo = new TutorialHandAdviceInfo(clickPosition),
                HighlightZone = _getUiProviderCommand.GetRectProvider(plankKey).GetRect(),
                NoMessagePanel = true,
            });
            
            WaitForSelectorButtons().Forget();
        }
        
        private async UniTask WaitForSelectorButtons()
        {
            var key = UIProviderKeys.ToWorkshiftStructureSelectorKey(TargetBuilding.ModelId);
            var token = _cancellationTokenSource.Token;
            // On false the chain stops here and no later step is shown.
            var success = await _getUiProviderCommand.TryAwaitRectProvider(key, token);
            if (!success)
                return;
            
            var rect = _getUiProviderCommand.GetRectProvider(key).GetRect();
            ShowStep(new TutorialStepInteractor.DisplayProtocol
            {
                HandAdviceInfo = new TutorialHandAdviceInfo(rect.position),
                HighlightZone = rect,
                NoMessagePanel = true,
            });

            WaitForWorkerAssignedToStructure().Forget();
        }

        /// <summary>
        /// The local handler only sets a flag; it is detached after the wait in both outcomes, and
        /// the interactor removal and modal close run even when cancelled.
        /// </summary>
        private async UniTask WaitForWorkerAssignedToStructure()
        {
            var scheduleChanged = false;
            var token = _cancellationTokenSource.Token;
            
            void OnSchedulesChanged(ScheduleData data)
                => scheduleChanged = true;

            _schedulesEntity.SchedulesChanged += OnSchedulesChanged;
            await UniTask.WaitUntil(() => scheduleChanged || token.IsCancellationRequested);
            _schedulesEntity.SchedulesChanged -= OnSchedulesChanged;
            StopAdviceInteractor();
            
            MessageBroker.Default.Publish(new CloseAllModalWindowMessage());

            if (token.IsCancellationRequested)
                return;

            //enable tracking camera on worker
            var targetEntity = new CameraTargetEntity(_trackingWorker.Transform);
            EntityStorage.RegisterEntity(targetEntity);
            await UniTask.WaitUntil(() => _trackingWorker.Stats.Get<bool>("unit_is_working").Value || token.IsCancellationRequested);
            EntityStorage.UnRegisterEntity(targetEntity);
            if (token.IsCancellationRequested)
                return;


            // Last step: no highlight, and the continue button moves the machine on.
            ShowStep(new TutorialStepInteractor.DisplayProtocol
            {
                CharacterInfo = GetTutorialCharacterInfo(),
                NoHighlight = true,
                Text = Localization.Get("workshift_tutorial_advice_2"),
                ContinueAction = MoveNext,
            });
        }
    }
}
