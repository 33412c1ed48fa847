/*
 * Runs the repair step of the tutorial. On entry it raises an emergency on the tutorial building,
 * points the camera at it, and hands control to a worker-assignment interactor whose rect updates
 * redraw a pointing-hand advice. When that interactor reports completion, the state drops it,
 * makes the camera follow the dispatched worker, and waits for the building's controller state to
 * leave Repairing. It then shows a closing message that advances the machine. A shift change exits
 * and re-enters the state, and a per-entry token source cancelled in Exit makes pending awaits
 * return.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Systems;
using Game.UI;
using Game.Units;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Tutorial
{
	public class RepairTutorialState : TutorialState
	{
		public override bool CameraLockRequired => true;

		private readonly CommandService.ICommandStorage _commandStorage;

		/// <summary>
		/// Recreated on every OnEnter and cancelled and disposed in Exit; every await here checks
		/// its token so work resumed after Exit returns without touching the UI.
		/// </summary>
		private CancellationTokenSource _tokenSource;

		private ModularStructure _constructedBuilding;

		/// <summary>
		/// The active worker-assignment interactor; disposed as soon as a worker is assigned, or in
		/// Exit.
		/// </summary>
		private IDisposable _selectWorkerInteractor;
		/// <summary>
		/// Registration of the camera target following the dispatched worker; set in
		/// OnWorkerAssigned and cleared once repair ends or on Exit.
		/// </summary>
		private IDisposable _workerTracker;

		public RepairTutorialState(InjectProtocol injectProtocol, TutorialStateMachine stateMachine, 
			CommandService.ICommandStorage commandStorage) : base(injectProtocol, stateMachine)
		{
			_commandStorage = commandStorage;
		}

		protected override async void OnEnter()
		{
			_tokenSource = new CancellationTokenSource();

			// A shift change restarts the whole step: Exit cancels the running awaits and disposes
			// the interactors, then Enter runs OnEnter again with a fresh token source.
			MessageBroker.Default.Receive<ShiftChangedMessage>().Subscribe(_ =>
			{
				Exit();
				Enter();
			}).AddTo(CompositeDisposable);

			var token = _tokenSource.Token;
			
			// The building comes from a shared stat under the same key the tech card states read.
			_constructedBuilding = Stats.Get<ModularStructure>("second_tutorial_building_link").Value;
			
			_commandStorage.Get<CreateEmergencySituationCommand>().Execute(_constructedBuilding);

			// The camera moves only after five frames; each wait is followed by a token check
			// because Exit may have run during it.
			await UniTask.DelayFrame(5);

			if (token.IsCancellationRequested)
				return;

			var camera = EntityStorage.GetSingleByType<CameraEntity>();
			var position = _constructedBuilding.StructureView.Transform.position;
			camera.SetLookPosition(position);

			// One more frame passes after moving the camera before the button advice is shown.
			await UniTask.DelayFrame(1);
			
			if (token.IsCancellationRequested)
				return;

			ShowEmergencyButton();
		}

		/// <summary>
		/// Base Exit runs first, then the token is cancelled so pending awaits return, and both
		/// disposables are released; the null checks cover an Exit before either was created.
		/// </summary>
		public override void Exit()
		{
			base.Exit();
			_tokenSource.Cancel();
			_tokenSource.Dispose();
			
			_workerTracker?.Dispose();
			_selectWorkerInteractor?.Dispose();
		}

		/// <summary>
		/// The interactor pushes highlight rect and click position through the update command,
		/// which redraws the advice, and fires the complete command once a worker is assigned; both
		/// commands are tied to CompositeDisposable.
		/// </summary>
		private void ShowEmergencyButton()
		{
			var emergencyButtonPositionCommand = new ReactiveCommand<UpdateAdviceProtocol>().AddTo(CompositeDisposable);
			var completeCommand = new ReactiveCommand().AddTo(CompositeDisposable);

			var injectProtocol = new WorkersAssignTutorialInteractor.DirectInjectProtocol()
			{
				TrackingBuilding = _constructedBuilding,
				UpdateWindowCommand =  emergencyButtonPositionCommand, 
				OnCompleteCommand = completeCommand
			};

			emergencyButtonPositionCommand.Subscribe(UpdateClickAdvice);
			completeCommand.Subscribe(_ => OnWorkerAssigned().Forget());

			var interactor = AddInteractor<WorkersAssignTutorialInteractor>(injectProtocol);
			interactor.Init();

			_selectWorkerInteractor = interactor;
		}

		/// <summary>
		/// Each update replaces the shown step with the new highlight and hand position, keeping
		/// the first repair text.
		/// </summary>
		private void UpdateClickAdvice(UpdateAdviceProtocol protocol)
		{
			var displayProtocol = new TutorialStepInteractor.DisplayProtocol
			{
				HighlightZone = protocol.HighlightRect,
				HandAdviceInfo = new TutorialHandAdviceInfo(protocol.ClickPosition),
				Text = Localization.Get("repair_tutorial_text_1"),
				CharacterInfo = GetTutorialCharacterInfo(),
			};
			
			ShowStep(displayProtocol);
		}

		private async UniTask OnWorkerAssigned()
		{
			_selectWorkerInteractor?.Dispose();
			_selectWorkerInteractor = null;

			StopAdviceInteractor();

			_workerTracker = FocusCameraOnDispatchedWorker();

			// currentState starts as Repairing and follows the controller's state property; the
			// wait below ends once it holds any other state or the token is cancelled.
			_constructedBuilding.TryGetModule(StructureModuleType.Controller, out StatesModule statesModule);
			var currentState = ModularStructureStateId.Repairing;
			statesModule.StateProperty
				.Subscribe(x => currentState = x)
				.AddTo(CompositeDisposable);

			var token = _tokenSource.Token;
			
			await UniTask.WaitUntil(() => currentState != ModularStructureStateId.Repairing || token.IsCancellationRequested);

			if (token.IsCancellationRequested)
				return;

			// Camera following stops when repair has ended, before the final message appears.
			_workerTracker.Dispose();
			_workerTracker = null;

			// The closing message limits the highlight to the game view and advances the state
			// machine on continue.
			var displayProtocol = new TutorialStepInteractor.DisplayProtocol
			{
				Text = Localization.Get("repair_tutorial_text_2"),
				CharacterInfo = GetTutorialCharacterInfo(),
				HighlightZone = GetRestrictionZoneRect("game_view_only"),
				ContinueAction = MoveNext
			};
			
			ShowStep(displayProtocol);
		}

		/// <summary>
		/// Finds the unit the urgent work entity lists for the tutorial building and registers a
		/// camera target on its transform; disposing the returned handle unregisters that target.
		/// </summary>
		private IDisposable FocusCameraOnDispatchedWorker()
		{
			var urgentWorkEntity = EntityStorage.GetSingleByType<UrgentWorkEntity>();
			
			urgentWorkEntity.WorkingUnits.TryGetValue(_constructedBuilding, out UnitEntity unitEntity);

			var unitTransform = unitEntity.Transform;
			var cameraTargetEntity = new CameraTargetEntity(unitTransform);
			EntityStorage.RegisterEntity(cameraTargetEntity);

			return Disposable.Create(() => EntityStorage.UnRegisterEntity(cameraTargetEntity));
		}
	}
}
