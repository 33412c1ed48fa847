/*
 * Guides the player to place a configured building at its fixed spot and then to assign workers to
 * it. OnEnter blocks construction cancellation with a temporal flag, puts a hand advice at the
 * screen projection of the fixed position and listens for StructurePlacedMessage. When the
 * required model is placed, the flag is released, placement mode is stopped and the structure is
 * stored in Stats as "constructed_building". A WorkersAssignTutorialInteractor then starts, and
 * its two commands either redraw the advice or lead to a final message whose continue action calls
 * MoveNext. Exit disposes the flag and the worker-advice commands in case the state leaves before
 * they are released.
 */
using System;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Tutorial
{
    public class ConstructBuildingInDefinedPlaceTutorial : TutorialState
    {
        private readonly ModelService.IModelStorage _modelStorage;
        private readonly CommandService.ICommandStorage _commandStorage;
        private readonly string RequiredBuildingId;
        
        /// <summary>
        /// Holds the two ReactiveCommands handed to the worker-assign interactor; ShowFinalMessage
        /// disposes and nulls it, and Exit's null-conditional call then skips it.
        /// </summary>
        private CompositeDisposable _workersAssignAdviceDisposable = new CompositeDisposable();
        /// <summary>
        /// Disposing this handle lifts the cancellation block; it is nulled after release so Exit's
        /// ?.Dispose does nothing for it.
        /// </summary>
        private IDisposable _lockConstructionCancelFlag;
        private UITutorialStepWindow.CharacterDisplayInfo _characterInfo;

        public override bool CameraLockRequired => true;

        public ConstructBuildingInDefinedPlaceTutorial(InjectProtocol injectProtocol, TutorialStateMachine stateMachine, ModelService.IModelStorage modelStorage, CommandService.ICommandStorage commandStorage) : base(injectProtocol, stateMachine)
        {
            _modelStorage = modelStorage;
            _commandStorage = commandStorage;
            // Read through StateMachine.Stats once in the constructor, so the id is fixed for this
            // instance.
            RequiredBuildingId = StateMachine.Stats.Get<string>("construct_tutorial_building").Value;
        }

        protected override void OnEnter()
        {
            // Taken first, so the player cannot cancel construction while this step runs.
            _lockConstructionCancelFlag = Flags.AddTemporalFlag<BlockConstructionCancellationFlag>();
            _characterInfo = GetTutorialCharacterInfo();
            CameraEntity camera = EntityStorage.GetSingleByType<CameraEntity>();
            StructureLockMapModel structureLockMapModel = _modelStorage.GetItem<StructureLockMapModel>(RequiredBuildingId);
            SceneLocationEntity sceneLocationEntity = EntityStorage.GetSingleByType<SceneLocationEntity>();
            FixedStructurePosition fixedPosition = structureLockMapModel.FixedPositions[0];
            
            Vector3 positionUnderFinger = _commandStorage.Get<DefineGridCoordinatesCommand>().CalculateStructureViewCenter(
                        RequiredBuildingId, fixedPosition.Orientation, sceneLocationEntity, fixedPosition.GridPos);
            
            IConstructionSelectionEntity constructionSelectionEntity = EntityStorage.GetSingleByType<IConstructionSelectionEntity>();
            // The hand position is projected to screen pixels only once on entry;
            // CameraLockRequired is true for this state.
            Vector3 handPosition = camera.Camera.WorldToScreenPoint(positionUnderFinger);
            ShowStep(
                new TutorialStepInteractor.DisplayProtocol()
                {
                    Text = Localization.Get("tutorial_building_construction"), 
                    CharacterInfo = _characterInfo,
                    HandAdviceInfo = new TutorialHandAdviceInfo(handPosition),
                    HighlightZone = GetRestrictionZoneRect("game_view_only")
                });
            
            // Every placed structure arrives here, and the handler filters by model id.
            MessageBroker.Default.Receive<StructurePlacedMessage>()
                .Subscribe(OnBuildingConstructed)
                .AddTo(CompositeDisposable);
        }

        public override void Exit()
        {
            base.Exit();
            _lockConstructionCancelFlag?.Dispose();
            _workersAssignAdviceDisposable?.Dispose();
        }

        private void OnBuildingConstructed(StructurePlacedMessage msg)
        {
            // Only the configured model triggers the follow-up steps.
            if (msg.StructureEntity.ModelId == RequiredBuildingId)
            {
                _lockConstructionCancelFlag.Dispose();
                _lockConstructionCancelFlag = null;

                _commandStorage.Execute("StopBuildingPlacementCommand");
                // Stored so ShowConstructionStartAdvice can read it back as TrackingBuilding; the
                // as cast stores null for a non-modular structure.
                StateMachine.Stats.Set("constructed_building", msg.StructureEntity as ModularStructure);

                ShowConstructionStartAdvice();
            }
        }

        private void ShowConstructionStartAdvice()
        {
            ShowStep(
                new TutorialStepInteractor.DisplayProtocol()
                {
                    Text = Localization.Get("tutorial_building_construction_2"), 
                    CharacterInfo = _characterInfo,
                    HighlightZone = GetRestrictionZoneRect("game_view_only")
                });

            // The interactor reports back only through these commands: OnCompleteCommand ends the
            // advice and UpdateWindowCommand moves the hand and highlight.
            WorkersAssignTutorialInteractor.DirectInjectProtocol workerAssignAdviceProtocol =
                new WorkersAssignTutorialInteractor.DirectInjectProtocol()
                {
                    OnCompleteCommand = new ReactiveCommand(),
                    TrackingBuilding = StateMachine.Stats.Get<ModularStructure>("constructed_building").Value,
                    UpdateWindowCommand = new ReactiveCommand<UpdateAdviceProtocol>()
                };
            // Both commands share one composite, so a single Dispose in ShowFinalMessage or Exit
            // releases them and their subscriptions together.
            _workersAssignAdviceDisposable.Add(workerAssignAdviceProtocol.OnCompleteCommand);
            _workersAssignAdviceDisposable.Add(workerAssignAdviceProtocol.UpdateWindowCommand);
            workerAssignAdviceProtocol.OnCompleteCommand.Subscribe(_ => ShowFinalMessage());
            workerAssignAdviceProtocol.UpdateWindowCommand.Subscribe(UpdateConstructionWorkAdvice);
            // Init runs after both subscriptions exist, so signals raised during Init still reach
            // the handlers.
            AddInteractor<WorkersAssignTutorialInteractor>(workerAssignAdviceProtocol).Init();
        }

        /// <summary>
        /// Keeps the same text but moves the hand and highlight to the position and rect supplied
        /// by the interactor.
        /// </summary>
        private void UpdateConstructionWorkAdvice(UpdateAdviceProtocol protocol)
        {
            ShowStep(
                new TutorialStepInteractor.DisplayProtocol()
                {
                    Text = Localization.Get("tutorial_building_construction_2"), 
                    CharacterInfo = _characterInfo,
                    HandAdviceInfo = new TutorialHandAdviceInfo(protocol.ClickPosition),
                    HighlightZone = protocol.HighlightRect
                });
        }
        
        private void ShowFinalMessage()
        {
            // Ends the worker-advice commands before the last message; nulling the field lets Exit
            // skip them.
            _workersAssignAdviceDisposable.Dispose();
            _workersAssignAdviceDisposable = null;
            // Rect.zero leaves nothing highlighted, and continuing calls MoveNext.
            ShowStep(
                new TutorialStepInteractor.DisplayProtocol()
                {
                    Text = Localization.Get("tutorial_building_construction_3"),
                    CharacterInfo = _characterInfo,
                    HighlightZone = Rect.zero,
                    ContinueAction = MoveNext
                });
        }
    }
}
