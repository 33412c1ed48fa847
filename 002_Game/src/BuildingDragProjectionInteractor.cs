/*
 * Turns a mouse drag into an L-shaped run of conveyor or pipe cells and builds it when the button
 * is released. Pressing the left button records the start cell. Cursor moves update the end cell
 * through the inherited selected-cell property, and each update rebuilds the projected cells,
 * their availability and the direction of each leg. Releasing the button either creates a single
 * piece or builds a line, then refreshes the pathfinding map and ends placement. A selection is
 * kept only for transporter structures, and while one is held the interactor keeps flags that
 * block camera controls and selection.
 */
using System.Collections.Generic;
using System.Text;
using EntityService;
using ModelService;
using UniRx;
using UnityEngine;
using UnityEngine.InputSystem;
using Services;

namespace Game
{
    public class BuildingDragProjectionInteractor : BuildingProjectionInteractorBase
    {
        #region Fields
        
        /// <summary>
        /// Release action, bound in PrepareInputActions; the drag ends on its performed phase,
        /// while the drag starts on the click's started phase.
        /// </summary>
        private InputAction _leftMouseRelease;

        /// <summary>
        /// True from a successful OnDragStart until the next OnDragEnd; while it is set, cell
        /// updates move only the end of the line.
        /// </summary>
        private bool        _isDragging                  = false;
        /// <summary>
        /// Toggled by the rotate key during a drag; makes the distance fallback in
        /// ShouldShiftXAxisFirst lay the shorter axis first.
        /// </summary>
        private bool        _constructLineByShortestBound = false;

        /// <summary>
        /// Grid cells at the two ends of the drag; equal values mean a single piece.
        /// </summary>
        private Vector2Int  _startGridPosition;
        private Vector2Int  _endGridPosition;

        /// <summary>
        /// Directions of the first and second leg of the L, set in RecalculateOccupationCells; they
        /// are equal for a straight line.
        /// </summary>
        private CellSide    _trackStartOrientation;
        private CellSide    _trackEndOrientation;
        /// <summary>
        /// Number of cells in the first leg, elbow included; cells from this index on take the end
        /// orientation when the line is built.
        /// </summary>
        private int         _orientationChangeIndex;

        /// <summary>
        /// Holds the temporal flags for the current transporter selection; clearing or disposing it
        /// releases them.
        /// </summary>
        private CompositeDisposable         _activeConstructionFlags = new CompositeDisposable();

        private ConnectorsMapEntity         _connectorsMap;
        private ConstructTransporterCommand _constructTransporterCommand;
        #endregion

        #region Constructor

        public BuildingDragProjectionInteractor(
            EntityStorage entityStorage,
            IModelStorage modelStorage,
            SelectorView.Factory selectorFactory,
            InputSystem inputSystem,
            CommandService.ICommandStorage commandStorage,
            IFlagsManager flags) : base(
            entityStorage,
            modelStorage,
            selectorFactory,
            inputSystem,
            commandStorage,
            flags) { }

        #endregion

        #region API

        public override void Init()
        {
            base.Init();

            _connectorsMap               = EntityStorage.GetSingleByType<ConnectorsMapEntity>();
            _constructTransporterCommand = _commandStorage.Get<ConstructTransporterCommand>();

            // Keeps the start pinned while dragging, so only the end follows the cursor; outside a
            // drag both ends track the same cell, which gives a one-cell projection.
            _selectedCellProperty.Subscribe(pos =>
            {
                if (!_isDragging)
                    _startGridPosition = pos;

                _endGridPosition = pos;

                if (_selectorViewProtocol.IsValid)
                    RecalculateOccupationCells();
            }).AddTo(CompositeDisposable);
        }

        public override void Dispose()
        {
            // Handlers are removed only if PrepareInputActions ran and assigned the actions.
            if (_leftMouseClick != null)
                _leftMouseClick.started -= OnDragStart;

            if (_leftMouseRelease != null)
                _leftMouseRelease.performed -= OnDragEnd;

            base.Dispose();
            // Disposing the flags ends the camera and selection blocks.
            _activeConstructionFlags.Dispose();
        }

        protected override void OnStructureSelected(string structureId)
        {
            // Releases the flags of the previous selection before the new id is examined.
            _activeConstructionFlags.Clear();

            if (!IsConveyorOrPipe(structureId))
            {
                // Non-transporter ids become an empty id, so the base drops the selection and this
                // interactor shows nothing; BuildingProjectionInteractor places those structures.
                structureId = string.Empty;
            }
            else
            {
                // Both flags stay active until the next selection or disposal clears
                // _activeConstructionFlags.
                _flags.AddTemporalFlag<BlockCameraControlsFlag>().AddTo(_activeConstructionFlags);
                _flags.AddTemporalFlag<BlockSelectionFlag>()      .AddTo(_activeConstructionFlags);
            }

            base.OnStructureSelected(structureId);
        }

        protected override void RecalculateOccupationCells()
        {
            // A zero-length drag projects one cell using the current orientation.
            if (_startGridPosition == _endGridPosition)
            {
                _selectedBuilding?.OnOccupationCellsChanged(new CellData[]
                {
                    new CellData()
                    {
                        GridPos              = _startGridPosition,
                        IsBuildingAvailable  = IsBuildingAvailable(_startGridPosition, _orientationProperty.Value),
                        WorldPos             = _defineCoordinateCommand.GridToWorldPosition(in _sceneLocationEntity, _startGridPosition),
                    }
                });
                return;
            }

            int xmax, xmin;
            int ymax, ymin;
            bool xIsMinAtStart, yIsMaxAtStart;
            int xDistance, yDistance;

            // Builds the bounding box of the drag and records which side the start lies on; the x
            // flag says whether the start holds the minimum, while the y flag says whether it
            // holds the maximum.
            if (_startGridPosition.x > _endGridPosition.x)
            {
                xmax = _startGridPosition.x;
                xmin = _endGridPosition.x;
                xIsMinAtStart = false;
            }
            else
            {
                xmax = _endGridPosition.x;
                xmin = _startGridPosition.x;
                xIsMinAtStart = true;
            }

            if (_startGridPosition.y > _endGridPosition.y)
            {
                ymax = _startGridPosition.y;
                ymin = _endGridPosition.y;
                yIsMaxAtStart = true;
            }
            else
            {
                ymax = _endGridPosition.y;
                ymin = _startGridPosition.y;
                yIsMaxAtStart = false;
            }

            xDistance = xmax - xmin;
            yDistance = ymax - ymin;

            // Maps a 0/1 selector per axis to the min or max coordinate of the box.
            Vector2Int corner(int x, int y) => new Vector2Int(
                x == 1 ? xmax : xmin,
                y == 1 ? ymax : ymin
            );

            Vector2Int[] points = new Vector2Int[3];

            // These selectors reproduce the start and end cells, so points[0] is the start and
            // points[2] is the end.
            Vector2Int startCorner = new Vector2Int(xIsMinAtStart ? 0 : 1, yIsMaxAtStart ? 1 : 0);
            Vector2Int endCorner   = new Vector2Int(xIsMinAtStart ? 1 : 0, yIsMaxAtStart ? 0 : 1);

            points[0] = corner(startCorner.x, startCorner.y);
            points[2] = corner(endCorner.x, endCorner.y);

            // points[1] is the elbow: with the x leg first it takes the end's x and the start's y,
            // otherwise the start's x and the end's y. Example: start (0,0), end (3,2), x first
            // gives elbow (3,0).
            bool xShift = ShouldShiftXAxisFirst(_startGridPosition, _endGridPosition);
            points[1] = xShift ? corner(endCorner.x, startCorner.y) : corner(startCorner.x, endCorner.y);

            // When the elbow coincides with an end the drag is a straight line, so both
            // orientations come from the whole start-to-end vector.
            if (points[2] != points[1] && points[0] != points[1])
            {
                _trackStartOrientation = (points[1] - points[0]).ToOrientation();
                _trackEndOrientation   = (points[2] - points[1]).ToOrientation();
            }
            else
            {
                _trackStartOrientation = (points[2] - points[0]).ToOrientation();
                _trackEndOrientation   = _trackStartOrientation;
            }

            // One leg covers dx+1 cells and the other dy+1, and the two share the elbow, so there
            // are dx+dy+1 cells; for (0,0) to (3,2) that is 6. A straight line gives the same
            // count with one distance zero.
            int arraySize = xDistance + yDistance + 1; 

            CellData[] cells = new CellData[arraySize];
            int i = 0;

            // pushCell skips positions already added, so the elbow that both legs visit is stored
            // once and the array is filled exactly.
            HashSet<Vector2Int> createdCellPositions = new HashSet<Vector2Int>();
            void pushCell(Vector2Int pos, CellSide orientation)
            {
                if (createdCellPositions.Contains(pos))
                    return;

                cells[i++] = new CellData()
                {
                    GridPos              = pos,
                    IsBuildingAvailable  = IsBuildingAvailable(pos, orientation),
                    WorldPos             = _defineCoordinateCommand.GridToWorldPosition(in _sceneLocationEntity, pos),
                };

                createdCellPositions.Add(pos);
            }

            // Each leg is walked from the start toward the end, so the cells come out in track
            // order.
            if (xShift)
            {
                // The first leg runs along x on the start row, since the elbow keeps the start's
                // y.
                int secondLineIndex = points[1].y;

                if (xIsMinAtStart)
                {
                    for (int x = xmin; x <= xmax; x++)
                        pushCell(new Vector2Int(x, secondLineIndex), _trackStartOrientation);
                }
                else
                {
                    for (int x = xmax; x >= xmin; x--)
                        pushCell(new Vector2Int(x, secondLineIndex), _trackStartOrientation);
                }

                // Recorded after the first leg, elbow included: in the (0,0) to (3,2) example
                // x=0..3 gives 4, and the second leg then adds only (3,1) and (3,2).
                _orientationChangeIndex = i;

                int thirdLineIndex = points[2].x;

                if (yIsMaxAtStart)
                {
                    for (int y = ymax; y >= ymin; y--)
                        pushCell(new Vector2Int(thirdLineIndex, y), _trackEndOrientation);
                }
                else
                {
                    for (int y = ymin; y <= ymax; y++)
                        pushCell(new Vector2Int(thirdLineIndex, y), _trackEndOrientation);
                }
            }
            else
            {
                // With y first, the first leg runs along the start column and the second along the
                // end row.
                int firstLineIndex = points[0].x;

                if (yIsMaxAtStart)
                {
                    for (int y = ymax; y >= ymin; y--)
                        pushCell(new Vector2Int(firstLineIndex, y), _trackStartOrientation);
                }
                else
                {
                    for (int y = ymin; y <= ymax; y++)
                        pushCell(new Vector2Int(firstLineIndex, y), _trackStartOrientation);
                }

                _orientationChangeIndex = i;
                
                int secondLineIndex = points[2].y;

                if (xIsMinAtStart)
                {
                    for (int x = xmin; x <= xmax; x++)
                        pushCell(new Vector2Int(x, secondLineIndex), _trackEndOrientation);
                }
                else
                {
                    for (int x = xmax; x >= xmin; x--)
                        pushCell(new Vector2Int(x, secondLineIndex), _trackEndOrientation);
                }
            }

            _selectedBuilding.OnOccupationCellsChanged(cells);
            createdCellPositions.Clear();
            // The facing follows the last leg, so a one-piece placement and the selector view use
            // the direction the line ended with; subscribers of the orientation property are
            // notified of this value.
            _orientationProperty.Value = _trackEndOrientation;
        }

        #endregion

        #region Implementation

        protected override void PrepareInputActions()
        {
            base.PrepareInputActions();
            
            // Must follow base.PrepareInputActions, which assigns _leftMouseClick; using the
            // started phase catches the start cell at press time.
            _leftMouseClick.started += OnDragStart;

            _leftMouseRelease = _inputSystem.PlayerInput.LeftMouseRelease;
            _leftMouseRelease.performed += OnDragEnd;
        }


        /// <summary>
        /// During a drag of a transporter the rotate key swaps which axis is laid first instead of
        /// rotating the piece.
        /// </summary>
        protected override void OnRotationButtonClick(InputAction.CallbackContext context)
        {
            if (_isDragging && _selectedBuilding != null)
            {
                // This changes the result only when ShouldShiftXAxisFirst reaches its distance
                // fallback; a connector next to either end still decides the axis.
                _constructLineByShortestBound = !_constructLineByShortestBound;
                RecalculateOccupationCells();
            }
            else
            {
                base.OnRotationButtonClick(context);
            }
        }

        protected override void SelectCell(Vector2Int cursorGridPos)
        {
            base.SelectCell(cursorGridPos);

            // Outside a drag both ends collapse onto the new cell; during a drag only the end
            // moves.
            if (!_isDragging)
            {
                _startGridPosition = _selectedCellProperty.Value;
                _endGridPosition   = _startGridPosition;
            }
            else
            {
                _endGridPosition = _selectedCellProperty.Value;
            }
        }

        private void OnDragStart(InputAction.CallbackContext callbackContext)
        {
            // The out argument overwrites _startGridPosition even when the cast misses; only a hit
            // starts the drag.
            if (TryCastClick(CursorPosition, out _startGridPosition))
            {
                _isDragging = true;
                _endGridPosition = _startGridPosition;
            }
        }

        private void OnDragEnd(InputAction.CallbackContext callbackContext)
        {
            // A release without a matching successful press is ignored.
            if (!_isDragging)
                return;

            _isDragging = false;

            // Building happens only when the projection as a whole is reported available.
            if (_selectedBuilding != null && _selectedBuilding.IsBuildingAvailableProperty.Value)
            {
                string buildingId = _selectedBuilding.BuildingId;
                CellSide cellSide = _orientationProperty.Value;

                // A zero-length drag places a single piece with the current orientation instead of
                // a line.
                if (_startGridPosition == _endGridPosition)
                {
                    _createStructureCommand.Execute(new CreateStructureCommand.StructureCreatingProtocol
                    {
                        ModelId = buildingId,
                        InitialCellPos = _startGridPosition,
                        Orientation = cellSide
                    });
                }
                else
                {
                    // The line build receives both leg orientations, the index where they switch
                    // and the projected cells.
                    _constructTransporterCommand.BuildTransportersLine(
                            buildingId, 
                            _startGridPosition, 
                            _endGridPosition,
                            _trackStartOrientation, 
                            _trackEndOrientation,
                            _orientationChangeIndex,   
                            _selectedBuilding.OccupiedCellsProperty
                    );
                }
            
                // The pathfinding map is refreshed after the new structures are placed.
                _aStarEntity.UpdateMap();

                // Resets both ends to the current cell, so the projection shrinks back to one
                // piece before the selection is dropped.
                _startGridPosition = _selectedCellProperty.Value;
                _endGridPosition   = _startGridPosition;

                RecalculateOccupationCells();
                DropSelection();
            }

            if (_selectedBuilding != null && !_selectedBuilding.IsBuildingAvailableProperty.Value)
            {
                StringBuilder projection = new StringBuilder();

                foreach (var cell in _selectedBuilding.OccupiedCellsProperty)
                {
                    projection.AppendLine(cell.GridPos.ToString());
                }
            }
        }


        /// <summary>
        /// Casts the screen point onto the grid through the same commands the base uses for cursor
        /// moves.
        /// </summary>
        private bool TryCastClick(Vector2 screenPos, out Vector2Int gridPos)
           => _castClickCommand.ScreenPointToGridPos(screenPos, _defineCoordinateCommand, _sceneLocationEntity, out gridPos);

        /// <summary>
        /// Decides whether the first leg runs along x. Connectors take priority and are checked in
        /// this order: one behind the start along x gives true, one behind the start along y gives
        /// false, one ahead of the end along x gives false, and one ahead of the end along y gives
        /// true.
        /// </summary>
        private bool ShouldShiftXAxisFirst(Vector2Int startGridIndex, Vector2Int endGridIndex)
        {
            int xDistance = endGridIndex.x - startGridIndex.x;
            int yDistance = endGridIndex.y - startGridIndex.y;

            if (StructureHelper.TryGetStructureConnectorType(_selectedBuilding.BuildingId, out PortType type))
            {
                // These are the travel directions from start to end; Forward stands for increasing
                // y.
                var inputSideX = xDistance < 0 ? CellSide.Left : CellSide.Right;
                var inputSideY = yDistance > 0 ? CellSide.Forward : CellSide.Backward;
                if (_connectorsMap.IsConnectorPresent(startGridIndex - inputSideX.ToVector2Int(), type, inputSideX))
                    return true;

                if (_connectorsMap.IsConnectorPresent(startGridIndex - inputSideY.ToVector2Int(), type, inputSideY))
                    return false;

                if (_connectorsMap.IsConnectorPresent(endGridIndex + inputSideX.ToVector2Int(), type, inputSideX.ToOpposite()))
                    return false;

                if (_connectorsMap.IsConnectorPresent(endGridIndex + inputSideY.ToVector2Int(), type, inputSideY.ToOpposite()))
                    return true;
            }

            // Taking abs values of the distances for correct work of the algorithm.
            xDistance = Mathf.Abs(xDistance);
            yDistance = Mathf.Abs(yDistance);

            // Without a deciding connector the longer axis goes first, or the shorter one after
            // the rotate toggle. Equal distances return false in both modes, so a square drag
            // always lays the y leg first. Example: dx 5 and dy 2 give true, or false once
            // toggled.
            return _constructLineByShortestBound ? xDistance < yDistance : xDistance > yDistance;
        }

        /// <summary>
        /// Checks one cell for the selected building, using the orientation of the leg the cell
        /// lies on.
        /// </summary>
        private bool IsBuildingAvailable(Vector2Int gridPosition, CellSide orientation)
        {
            return _checkConstructionConditionsCommand.IsConstructionAvailable(
                _selectedBuilding.BuildingId,
                _sceneLocationEntity,
                gridPosition,
                orientation
            );
        }
        
        #endregion
    }
}
