/*
 * Runs a tutorial that guides the player to assign a worker to the tracked building's urgent work.
 * The steps chain through fire-and-forget calls: wait for any briefing to end, highlight the
 * building's urgent button, highlight a worker card, then check every frame until that worker
 * appears among the urgent work's working units and execute OnCompleteCommand. All steps of one
 * run share _cancellationTokenSource. A ShiftChangedMessage cancels the current run and starts
 * again from the first step. If awaiting a rect provider reports failure, the chain stops without
 * completing.
 */
using UniRx;
using CommandService;
using InteractorService;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Threading;
using System.Linq;
using System;
using Game.Systems;
using Game.Structures;
using Game.Structures.UI;
using Game.Utils;
using Game.WorkShift;
using EntityService;
using Game.Units;
using Services;

namespace Game.Tutorial
{
    public class WorkersAssignTutorialInteractor : Interactor, IDisposable
    {
        private readonly ICommandStorage _commandStorage;
        private readonly EntityStorage _entityStorage;
        private readonly DirectInjectProtocol _protocol;
        private readonly IFlagsManager _flags;
        
        private UnitEntity _chosenWorker;
        private GetUiElementProviderCommand _getUiProviderCommand;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Kept outside CompositeDisposable, because that collection is cleared on every restart.
        /// </summary>
        private IDisposable _shiftChangedSubscription;
        /// <summary>
        /// Set first in Dispose, so shift messages that arrive during or after disposal are
        /// ignored.
        /// </summary>
        private bool _isDisposed = false;
        private bool _isBriefingInProgress = false;

        public WorkersAssignTutorialInteractor(ICommandStorage commandStorage, EntityStorage entityStorage, 
            IFlagsManager flags, DirectInjectProtocol injectProtocol)
        {
            _commandStorage = commandStorage;
            _entityStorage = entityStorage;
            _flags = flags;
            _protocol = injectProtocol;
        }

        public override void Init()
        {
            base.Init();

            _getUiProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();

            StartSteps();

            _shiftChangedSubscription = MessageBroker.Default.Receive<ShiftChangedMessage>().Subscribe(_ =>
            {
                if(_isDisposed) return;

                // Clearing also removes the briefing subscription, which the restart makes again.
                CompositeDisposable.Clear();
                // Cancelling before disposing lets the pending waits of the old run see the
                // cancellation and return.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();

                // Requests that all modal windows be closed before the steps restart.
                MessageBroker.Default.Publish(default(CloseAllModalWindowMessage));

                StartSteps();
            });
        }

        public override void Dispose()
        {
            if (_isDisposed) return;

            _isDisposed = true;

            base.Dispose();
            _shiftChangedSubscription.Dispose();
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        private void StartSteps()
        {
            // A new source is created for each run, because the previous one is cancelled and
            // disposed on restart.
            _cancellationTokenSource = new CancellationTokenSource();
            _flags.GetOrCreateFlagReactiveProperty<BriefingInProcessFlag>().
                Subscribe(x => _isBriefingInProgress = x).AddTo(CompositeDisposable);
            WaitForWorkButton().Forget();
        }

        private async UniTask WaitForWorkButton()
        {
            var token = _cancellationTokenSource.Token;

            // Do not display the tip while the briefing is running
            if (_isBriefingInProgress)
            {
                // Empty command signals temporary window hide
                _protocol.UpdateWindowCommand.Execute(new UpdateAdviceProtocol
                {
                    ClickPosition = Vector2.zero,
                    HighlightRect = Rect.zero
                });
                // Checks once per frame until the briefing ends or the run is cancelled.
                await UniTask.WaitUntil(() => !_isBriefingInProgress || token.IsCancellationRequested);
            }

            if(token.IsCancellationRequested) return;

            var key = UIProviderKeys.ToUrgentButtonKey(_protocol.TrackingBuilding.Guid);
            var elementFound = await _getUiProviderCommand.TryAwaitRectProvider(key, token);
            // A false result ends this run here, and OnCompleteCommand is not executed.
            if(!elementFound) return;

            var rect = _getUiProviderCommand.GetRectProvider(key).GetRect();

            var protocol = new UpdateAdviceProtocol
            {
                ClickPosition = rect.position,
                HighlightRect = rect
            };

            // The click point is the rect's position, which in Unity's Rect is its minimum x/y
            // corner.
            _protocol.UpdateWindowCommand.Execute(protocol);
            WaitForWorkerCard().Forget();
        }

        private async UniTask WaitForWorkerCard()
        {
            var workShiftEntity = _entityStorage.GetSingleByType<WorkShiftEntity>();
            // Free units are used first; the current shift's list supplies the worker only when no
            // unit is free.
            var workersList = workShiftEntity.GetFreeUnits();

            // In case of empty construction shift, pick the current one
            if (workersList.Count == 0)
                workersList = workShiftEntity.GetCurrentUnits().ToArray();

            // The tutorial waits for the first worker in the list.
            _chosenWorker = workersList[0];

            var workerCardKey = UIProviderKeys.ToConstructionWorkerButtonProviderKey(_chosenWorker.Guid);
            var elementFound = 
                await _getUiProviderCommand.TryAwaitRectProvider(workerCardKey, _cancellationTokenSource.Token);
            if(!elementFound) return;

            var rect = _getUiProviderCommand.GetRectProvider(workerCardKey).GetRect();

            var protocol = new UpdateAdviceProtocol
            {
                ClickPosition = rect.position,
                HighlightRect = rect
            };

            _protocol.UpdateWindowCommand.Execute(protocol);
            WaitUntilUnitAssigned().Forget();
        }

        private async UniTask WaitUntilUnitAssigned()
        {
            var token = _cancellationTokenSource.Token;

            var urgentWorkEntity = _entityStorage.GetSingleByType<UrgentWorkEntity>();
            do
            {
                // Yields before each check, so the first check happens one frame after the card is
                // highlighted.
                await UniTask.Yield();

                // WorkingUnits is searched by value for the chosen worker.
                var unitAssigned = _chosenWorker != null && urgentWorkEntity.WorkingUnits.ContainsValue(_chosenWorker);
                if(unitAssigned || token.IsCancellationRequested) break;
            }
            while(true);

            // A cancelled run leaves the loop without completing, so only the restarted run can
            // complete.
            if(!token.IsCancellationRequested)
                _protocol.OnCompleteCommand.Execute();
        }

        /// <summary>
        /// Supplied by the creator: the building whose urgent button is highlighted, a command that
        /// receives each highlight and click update, and a command executed once per uncancelled
        /// run when the worker is assigned.
        /// </summary>
        public struct DirectInjectProtocol
        {
            public StructureEntity  TrackingBuilding;
            public ReactiveCommand<UpdateAdviceProtocol> UpdateWindowCommand;
            public ReactiveCommand OnCompleteCommand;
        }
    }
}
