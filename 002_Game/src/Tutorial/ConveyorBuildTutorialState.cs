/*
 * Guides the player through building a straight conveyor track and then getting it built. The
 * track runs from the output port of a chosen transporting building to the input port of the
 * building constructed earlier. OnEnter finds both ports, frames the camera and highlights the two
 * end cells. The steps then chain through callbacks: advice, conveyor selection, placement along a
 * guide line, and a per-frame wait loop that sends the player to assign workers and answer a quiz.
 * Picking another building during placement drops back to selection, and Exit cancels the wait
 * loop and releases the placement subscriptions and the construction-cancellation flag.
 */
using Cysharp.Threading.Tasks;
using Game.Systems;
using Game.UI;
using UniRx;
using UnityEngine;
using Zenject;
using DisplayProtocol = Game.Tutorial.TutorialStepInteractor.DisplayProtocol;

namespace Game.Tutorial
{
    public class ConveyorBuildTutorialState : TutorialState
    {
        private readonly CommandService.ICommandStorage _commandStorage;
        private readonly ModelService.IModelStorage _modelStorage;
        /// <summary>
        /// Carries highlight and click positions from the selection interactor into UpdateStep;
        /// subscribed in OnEnter.
        /// </summary>
        private readonly ReactiveCommand<UpdateAdviceProtocol> _updateAdviceCommand = new ReactiveCommand<UpdateAdviceProtocol>();
        /// <summary>
        /// Fires when the player has picked the conveyor option and leads to ShowPlacingAdvice.
        /// </summary>
        private readonly ReactiveCommand _onSelectionCompleteCommand = new ReactiveCommand();
        private readonly ZoneHighlightCellView.Factory _highlightsFactory;
        /// <summary>
        /// Text of the current step, reused by UpdateStep so that moving the highlight leaves the
        /// message unchanged.
        /// </summary>
        private string _adviceText;
        private string _requiredStructureCategory;
        /// <summary>
        /// Handle of the BlockConstructionCancellationFlag; disposed once the whole track is placed
        /// or on Exit, and set to null after the first release.
        /// </summary>
        private System.IDisposable _lockCancellationFlag;

        private PointsData _pointsData;

        private DefineGridCoordinatesCommand _defineCoordCommand;
        private SceneLocationEntity _scene;

        /// <summary>
        /// Conveyor on each track cell, index 0 at the start cell; filled by OnBuildingPlaced and
        /// polled by WaitUntilAllConveyorsBuilt.
        /// </summary>
        private ModularStructure[] _conveyors;
        /// <summary>
        /// Set when the wait loop starts; from then on placement messages are filtered out, so the
        /// track check and the loop cannot start twice.
        /// </summary>
        private bool _conveyorsProgressTrackerActive = false;
        /// <summary>
        /// Created in OnEnter and cancelled in Exit; its token ends the wait loop.
        /// </summary>
        private System.Threading.CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Placement-phase subscriptions, kept apart from the base CompositeDisposable so they can
        /// be dropped on a selection change without ending the state.
        /// </summary>
        private CompositeDisposable _conveyorConstructionDisposable = new CompositeDisposable();

        private readonly string RequiredStructureId = "conveyor_belt";
        private UITutorialStepWindow.CharacterDisplayInfo _characterInfo;

        public ConveyorBuildTutorialState(InjectProtocol injectProtocol, TutorialStateMachine stateMachine, ModelService.IModelStorage modelStorage, 
            CommandService.ICommandStorage commandStorage, ZoneHighlightCellView.Factory highlightsFactory) : base(injectProtocol, stateMachine)
        {
            _commandStorage = commandStorage;
            _highlightsFactory = highlightsFactory;
            _modelStorage = modelStorage;
        }

        public override bool CameraLockRequired => true;

        protected override void OnEnter()
        {
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            _lockCancellationFlag = Flags.AddTemporalFlag<BlockConstructionCancellationFlag>();
            _characterInfo = GetTutorialCharacterInfo();

            var cameraEntity = EntityStorage.GetSingleByType<CameraEntity>();
            _defineCoordCommand = _commandStorage.Get<DefineGridCoordinatesCommand>();
            _scene = EntityStorage.GetSingleByType<SceneLocationEntity>();

            // Looked up once to fill the {category} placeholder of the selection advice.
            _requiredStructureCategory = _modelStorage.GetItem<StructureModel>(RequiredStructureId).Category;
            _updateAdviceCommand.Subscribe(UpdateStep).AddTo(CompositeDisposable);
            _onSelectionCompleteCommand.Subscribe(_ => ShowPlacingAdvice()).AddTo(CompositeDisposable);

            // Runs after _defineCoordCommand and _scene are set, because it converts grid cells to
            // world positions.
            _pointsData = PreparePointsData();
       
            cameraEntity.SetZoom(0.32f);
            cameraEntity.SetLookPosition(_pointsData.LookWorldPos);

            // One slot per track cell; TrackLength counts both end cells.
            _conveyors = new ModularStructure[_pointsData.TrackLength];

            HighlightConveyorPoints();
            ShowInitAdvice();

        }

        public override void Exit()
        {
            base.Exit();

            // Cleared here as well as on a selection change, so placement messages stop reaching
            // OnBuildingPlaced once the state ends.
            _conveyorConstructionDisposable.Clear();
            _lockCancellationFlag?.Dispose();

            // Cancelling makes the wait loop leave at its next check without showing the final
            // message.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        private PointsData PreparePointsData()
        {
            var buildings = EntityStorage.GetSingleByType<EntitiesList<TransportingStructure>>();
            var requiredId = StateMachine.Stats.Get<string>("connecting_tutorial_building").Value;

            TransportingStructure transportingBuilding = null;
            // Takes the first transporting building whose ModelId matches the stat; if none
            // matches, transportingBuilding stays null and reading its ports below throws.
            foreach (var transporting in buildings)
            {
                if (transporting.ModelId == requiredId)
                {
                    transportingBuilding = transporting;
                    break;
                }
            }

            var startPort = transportingBuilding.OutputPorts[0];
            var startPos = startPort.WorldGridPos;

            var constructedBuilding = StateMachine.Stats.Get<ModularStructure>("constructed_building").Value;

            var endPort = constructedBuilding.InputPorts[0];
            var endPos = endPort.WorldGridPos;

            // Camera target is the world point halfway between the two port cells, e.g. ports at
            // (3,5) and (3,9) give grid point (3,7).
            Vector3 lookWorldPos = _defineCoordCommand.GridToWorldPosition(in _scene, new Vector2((startPos.x + endPos.x) / 2f, (startPos.y + endPos.y) / 2f));
            // Track ends are the cells one step outside each port along its CellSide, while the
            // world positions below stay on the port cells themselves.
            Vector2Int startGridPos = startPort.WorldGridPos + startPort.CellSide.ToVector2Int();
            Vector2Int endGridPos = endPort.WorldGridPos + endPort.CellSide.ToVector2Int();
            Vector3 startWorldPos = _defineCoordCommand.GridToWorldPosition(in _scene, startPort.WorldGridPos, true);
            Vector3 endWorldPos = _defineCoordCommand.GridToWorldPosition(in _scene, endPort.WorldGridPos, true);

            // Track cells with both ends included: ends at (3,6) and (3,10) are 4 apart, giving 5.
            // The cast truncates, so only a track along one axis gives an exact count.
            int length = (int)(endGridPos - startGridPos).magnitude + 1;

            return new PointsData
            {
                StartGridPos = startGridPos,
                StartWorldPos = startWorldPos,
                StartPortOrientation = startPort.CellSide,
                EndGridPos = endGridPos,
                EndWorldPos = endWorldPos,
                EndPortOrientation = endPort.CellSide,
                LookWorldPos = lookWorldPos,
                TrackLength = length,
            };
        }

        private void HighlightConveyorPoints()
        {
            // Markers sit on the track end cells next to the ports, not on the port cells.
            Vector3 startWorldPos = _defineCoordCommand.GridToWorldPosition(in _scene, _pointsData.StartGridPos, true);
            Vector3 endWorldPos = _defineCoordCommand.GridToWorldPosition(in _scene, _pointsData.EndGridPos, true);

            var materialStorage = EntityStorage.GetSingleByType<GameResourcesStorageEntity>();
            // Both markers use scale (2, 1, 2) and differ only in material; their handles go into
            // the base CompositeDisposable.
            _highlightsFactory.Create(new ZoneHighlightProtocol
            {
                CenterPos = startWorldPos,
                Scale = 2f * new Vector3(1, 0.5f, 1),
                Material = materialStorage.GetMaterial("sending_port_highlight_material")
            }).AddTo(CompositeDisposable);

            _highlightsFactory.Create(new ZoneHighlightProtocol
            {
                CenterPos = endWorldPos,
                Scale = 2f * new Vector3(1, 0.5f, 1),
                Material = materialStorage.GetMaterial("receiving_port_highlight_material")
            }).AddTo(CompositeDisposable);
        }
      
        private void ShowInitAdvice()
        {
            _adviceText = Localization.Get("tutorial_conveyor_advice_1");
            // Input is restricted to the game view; ContinueAction leads to the selection step.
            DisplayProtocol protocol = new DisplayProtocol
            {
                CharacterInfo = _characterInfo,
                HighlightZone = GetRestrictionZoneRect("game_view_only"),
                Text = _adviceText,
                ContinueAction = ShowSelectConveyorAdvice
            };

            ShowStep(protocol);
        }

        /// <summary>
        /// Also re-entered from OnSelectedBuildingChanged when the player selects another building
        /// during placement.
        /// </summary>
        private void ShowSelectConveyorAdvice()
        {
            _adviceText = Localization.Get("tutorial_conveyor_advice_2");
            // Fills the {category} and {conveyor_name} placeholders with localized names.
            _adviceText = _adviceText.Replace("{category}", Localization.Get(LocalizationKeys.ToCategoryName(_requiredStructureCategory)));
            _adviceText = _adviceText.Replace("{conveyor_name}", Localization.Get(LocalizationKeys.ToBuildingName(RequiredStructureId)));

            MessageBroker.Default.Publish(new CloseAllModalWindowMessage());

            var protocol = new BuildingOptionSelectTutorialInteractor.DirectInjectProtocol
            {
                RequiredStructureId = RequiredStructureId,
                UpdateWindowCommand = _updateAdviceCommand,
                OnCompleteCommand = _onSelectionCompleteCommand
            };

            // The interactor reports positions through _updateAdviceCommand and the finished
            // selection through _onSelectionCompleteCommand.
            var interactor = AddInteractor<BuildingOptionSelectTutorialInteractor>(protocol);
            interactor.Init();
        }

        private void UpdateStep(UpdateAdviceProtocol info)
        {
            // Keeps the current text and only moves the highlight and hand to where the interactor
            // points.
            var protocol = new DisplayProtocol
            {
                Text = _adviceText,
                HighlightZone = info.HighlightRect,
                HandAdviceInfo = new TutorialHandAdviceInfo(info.ClickPosition),
                CharacterInfo = _characterInfo,
                PanelPosition = MessagePanelPosition.TopCenter
            };

            ShowStep(protocol);
        }

        private void ShowPlacingAdvice()
        {
            // The selection interactor is removed before the placement step starts.
            RemoveInteractor<BuildingOptionSelectTutorialInteractor>();

            _adviceText = Localization.Get("tutorial_conveyor_advice_3");
            var protocol = new DisplayProtocol
            {
                CharacterInfo = _characterInfo,
                HighlightZone = GetRestrictionZoneRect("game_view_only"),
                Text = _adviceText,
                PanelPosition = MessagePanelPosition.TopCenter
            };

            ShowStep(protocol);

            // The guide line is pulled in by two world units at each end, so it starts and ends
            // one cell in from the port cells themselves.
            var delta = 2f * (_pointsData.EndWorldPos - _pointsData.StartWorldPos).normalized;
            var constructionLineProtocol = new ConstructionLineTutorialInteractor.DirectInjectProtocol
            {
                StartPos = _pointsData.StartWorldPos + delta,
                EndPos = _pointsData.EndWorldPos - delta,
            };

            var constructionLineInteractor = AddInteractor<ConstructionLineTutorialInteractor>(constructionLineProtocol);
            constructionLineInteractor.Init();

            // Placement messages reach OnBuildingPlaced only until the wait loop sets
            // _conveyorsProgressTrackerActive.
            MessageBroker.Default.Receive<StructurePlacedMessage>()
                .Where(a => _conveyorsProgressTrackerActive == false)
                .Subscribe(OnBuildingPlaced).AddTo(_conveyorConstructionDisposable);

            // Selecting any structure other than the conveyor sends the player back to the
            // selection step.
            EntityStorage.GetSingleByType<IConstructionSelectionEntity>().SelectedStructureIdProperty
                .Subscribe(OnSelectedBuildingChanged).AddTo(_conveyorConstructionDisposable);
        }

        private void OnBuildingPlaced(StructurePlacedMessage msg)
        {
            // Each conveyor placement re-checks the whole track; other structures are ignored.
            if(msg.StructureEntity.ModelId == RequiredStructureId)
            {
                // Steps from the start cell in the start port's facing direction, so the check
                // expects a straight track leaving that port.
                Vector2Int gridStep = _pointsData.StartPortOrientation.ToVector2Int();
                // No +1 here because the loop is inclusive: for ends (3,6) and (3,10), i runs 0 to
                // 4 and checks 5 cells, filling every slot of _conveyors.
                int length = (int)(_pointsData.EndGridPos - _pointsData.StartGridPos).magnitude;

                var buildings = _scene.OccupiedCells;
                bool completed = true;
                for (int i = 0; i <= length; i++)
                {
                    Vector2Int pos = _pointsData.StartGridPos + i * gridStep;
                    // Stops at the first empty or non-conveyor cell; slots filled before the stop
                    // are overwritten by the next check.
                    if(buildings.TryGetValue(pos, out var building) == false || building.ModelId != RequiredStructureId)
                    {
                        completed = false;
                        break;
                    }

                    _conveyors[i] = building as ModularStructure;
                }

                if(completed)
                {
                    // The complete track unblocks construction cancellation; nulling the field
                    // keeps Exit from disposing it again.
                    _lockCancellationFlag?.Dispose();
                    _lockCancellationFlag = null;

                    // Started without awaiting; the loop runs on its own until every conveyor is
                    // built or Exit cancels it.
                    WaitUntilAllConveyorsBuilt().Forget();
                }
            }
        }

        private void OnSelectedBuildingChanged(string buildingId) 
        {
            if(buildingId != RequiredStructureId)
            {
                // Drops both placement subscriptions, including the one that called this method,
                // before selection is set up again.
                _conveyorConstructionDisposable.Clear();
                RemoveInteractor<ConstructionLineTutorialInteractor>();
                ShowSelectConveyorAdvice();
            }
        }


        /// <summary>
        /// Polls once per frame until every conveyor is constructed and no quiz is open, or the
        /// state exits. Meanwhile it points the player at the urgent-work button of the first
        /// unbuilt conveyor that has no worker yet.
        /// </summary>
        private async UniTask WaitUntilAllConveyorsBuilt()
        {
            // Set first so further StructurePlacedMessage events are filtered out while the loop
            // runs.
            _conveyorsProgressTrackerActive = true;
            // Ends placement mode through a command looked up by name; the result is not awaited.
            _commandStorage.Execute("StopBuildingPlacementCommand").Forget();

            var token = _cancellationTokenSource.Token;
            var protocol = new DisplayProtocol
            {
                CharacterInfo = _characterInfo,
                HighlightZone = GetRestrictionZoneRect("game_view_only"),
                Text = Localization.Get("tutorial_conveyor_advice_4"),
                PanelPosition = MessagePanelPosition.BottomCenter
            };

            ShowStep(protocol);

            var getUiProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();

            bool allConveyorsBuilt = false;
            bool constructionAdviceInteractorActive = false;
            bool quizInProgress = false;

            var tutorialInteractorDisposable = new CompositeDisposable();

            var urgentWorkEntity = EntityStorage.GetSingleByType<UrgentWorkEntity>();

            // Each frame the loop waits while a worker-assign interactor or the quiz is up, and
            // otherwise scans the conveyors in track order for the first unbuilt one.
            do
            {
                await UniTask.Yield();

                // In a do-while, continue jumps to the loop condition; allConveyorsBuilt is still
                // false from the pass that started the interactor, so the loop keeps waiting.
                if (constructionAdviceInteractorActive || quizInProgress) 
                    continue;

                var bindsList = EntityStorage.GetSingleByType<ConstructionBindsListEntity>();
                // Reset for each scan; any unbuilt conveyor sets it back to false.
                allConveyorsBuilt = true;
                for (int i = 0; i < _conveyors.Length; i++)
                {
                    var conveyor = _conveyors[i];
                    if (conveyor.IsConstructed) continue;

                    allConveyorsBuilt = false;
                    if (!constructionAdviceInteractorActive)
                    {
                        var buttonKey = UIProviderKeys.ToUrgentButtonKey(conveyor.Guid);
                        var fullButtonKey = IRectDataProvider.FormProviderGuid(buttonKey);

                        // The urgent-work button is pointed at only if its UI entity exists and no
                        // worker is assigned yet to the structures bound to it; otherwise the scan
                        // ends and is retried next frame.
                        var showButtonHighlight = 
                            EntityStorage.HasByGuid(fullButtonKey)
                            && !urgentWorkEntity.IsWorkerAssignedToAnyOfStructures(bindsList.GetStructuresByButton(buttonKey));

                        if (!showButtonHighlight)
                            break;

                        // Fresh commands for each interactor; they join
                        // tutorialInteractorDisposable with the interactor and are disposed
                        // together.
                        var workerAssignProtocol = new WorkersAssignTutorialInteractor.DirectInjectProtocol
                        {
                            OnCompleteCommand = new ReactiveCommand(),
                            UpdateWindowCommand = new ReactiveCommand<UpdateAdviceProtocol>(),
                            TrackingBuilding = conveyor
                        };

                        tutorialInteractorDisposable.Add(workerAssignProtocol.OnCompleteCommand);
                        tutorialInteractorDisposable.Add(workerAssignProtocol.UpdateWindowCommand);
                        // On completion the interactor and its commands are cleared and scanning
                        // resumes from the next frame.
                        workerAssignProtocol.OnCompleteCommand.Subscribe(_ =>
                        {
                            // Opens the quiz once when workers are assigned. While
                            // quizInProgress is true the loop only waits, and the quiz's own
                            // dispose handler clears the flag.
                            if (!quizInProgress)
                            {
                                var quizModel = _modelStorage.GetSingle<QuizModel>();
                                var quizInteractor = AddInteractor<UIQuizInteractor>(quizModel);
                                void OnInteractorDisposed()
                                {
                                    // Unhooks itself first so the handler runs once per quiz.
                                    quizInteractor.DisposeEvent -= OnInteractorDisposed;

                                    RemoveInteractor<UIQuizInteractor>();
                                    quizInProgress = false;
                                }
                                quizInteractor.DisposeEvent += OnInteractorDisposed;
                                quizInteractor.Init();
                                quizInProgress = true;
                            }

                            // Lets the loop scan again; clearing the disposable disposes this
                            // interactor and the commands feeding this callback.
                            constructionAdviceInteractorActive = false;
                            tutorialInteractorDisposable.Clear();
                            ShowStep(new DisplayProtocol
                            {
                                CharacterInfo = _characterInfo,
                                HighlightZone = GetRestrictionZoneRect("game_view_only"),
                                Text = Localization.Get("tutorial_conveyor_advice_5"),
                                PanelPosition = MessagePanelPosition.BottomCenter
                            });
                        });

                        // Repeats advice 4 but moves the highlight and hand to what the
                        // worker-assign interactor points at.
                        workerAssignProtocol.UpdateWindowCommand.Subscribe(protocol => 
                        {
                            ShowStep(new DisplayProtocol 
                            {
                                CharacterInfo = _characterInfo,
                                Text = Localization.Get("tutorial_conveyor_advice_4"),
                                PanelPosition = MessagePanelPosition.BottomCenter,
                                HandAdviceInfo = new TutorialHandAdviceInfo(protocol.ClickPosition),
                                HighlightZone = protocol.HighlightRect,
                            });
                        });

                        var interactor = AddInteractor<WorkersAssignTutorialInteractor>(workerAssignProtocol);
                        interactor.Init();
                        tutorialInteractorDisposable.Add(interactor);

                        // Blocks further scans until the interactor completes, and break keeps at
                        // most one such interactor alive.
                        constructionAdviceInteractorActive = true;
                        break;
                    }
                }

            } while (allConveyorsBuilt == false && !token.IsCancellationRequested);

            // Disposes any interactor still active when the loop ends, e.g. after cancellation.
            tutorialInteractorDisposable.Dispose();
            // The final message follows only a normal finish, not an Exit.
            if(!token.IsCancellationRequested)
                ShowFinalMessage();
        }

        private void ShowFinalMessage()
        {
            // Its ContinueAction moves the state machine to the next state.
            var protocol = new DisplayProtocol
            {
                CharacterInfo = _characterInfo,
                HighlightZone = GetRestrictionZoneRect("game_view_only"),
                Text = Localization.Get("tutorial_conveyor_advice_6"),
                PanelPosition = MessagePanelPosition.TopCenter,
                ContinueAction = MoveNext
            };

            ShowStep(protocol);
        }

        /// <summary>
        /// Track geometry computed once in PreparePointsData: grid positions are the cells just
        /// outside the ports, world positions are the port cells.
        /// </summary>
        private struct PointsData
        {
            public Vector2Int StartGridPos;
            public CellSide StartPortOrientation;
            public Vector3 StartWorldPos;
            public Vector2Int EndGridPos;
            public CellSide EndPortOrientation;
            public Vector3 EndWorldPos;
            public Vector3 LookWorldPos;
            public int TrackLength;
        }
    }
}
