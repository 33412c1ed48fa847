/*
 * Handles click-to-place for every structure other than conveyors and pipes. On each cell change
 * it projects the structure's occupation mask at the selected cell and orientation and marks each
 * cell available or not. A left click on an available projection creates the structure, refreshes
 * the pathfinding map and ends placement. Rotation is switched off here, so the facing stays at
 * whatever the base last set.
 */
using EntityService;
using ModelService;
using UniRx;
using UnityEngine;
using UnityEngine.InputSystem;
using InteractorService;
using Services;

namespace Game
{
    public class BuildingProjectionInteractor : BuildingProjectionInteractorBase
    {
#region Constructor

        public BuildingProjectionInteractor(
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
            flags) {  }

#endregion

#region API

        public override void Dispose()
        {
            base.Dispose();

            _leftMouseClick.performed -= OnLeftMouseButtonClick;
        }

#endregion

#region Implementation

        protected override void PrepareInputActions()
        {
            base.PrepareInputActions();
            _leftMouseClick.performed += OnLeftMouseButtonClick;
        }

        private void OnLeftMouseButtonClick(InputAction.CallbackContext callbackContext)
        {
            // The click is ignored when nothing is selected or the projection is not available.
            if (_selectedBuilding != null && _selectedBuilding.IsBuildingAvailableProperty.Value)
            {
                _createStructureCommand.Execute(new CreateStructureCommand.StructureCreatingProtocol
                {
                    ModelId = _selectedBuilding.BuildingId,
                    InitialCellPos = _selectedCellProperty.Value,
                    Orientation = _orientationProperty.Value
                });

                _aStarEntity.UpdateMap();
                DropSelection();
            }
        }

        protected override void RecalculateOccupationCells()
        {
            if (_selectedBuilding == null)
                return;

            // The mask gives the cells the structure would cover with its anchor at the selected
            // cell.
            var projection = _defineCoordinateCommand.ProjectStructureOccupationMask(
                _selectedBuilding.BuildingId,
                _selectedCellProperty.Value,
                _orientationProperty.Value
            );

            int cellsCount = projection.Count;
            CellData[] nextStateCells = new CellData[cellsCount];
            int i = 0;

            // The predicate is built once per recalculation for the current orientation and then
            // applied to each cell.
            System.Predicate<Vector2Int> check = _checkConstructionConditionsCommand.GetCheckPredicate(
                _selectedBuilding.BuildingId, 
                _sceneLocationEntity,
                _orientationProperty.Value
            );

            foreach (var pos in projection)
            {
                nextStateCells[i++] = new CellData()
                {
                    GridPos = pos,
                    WorldPos = _defineCoordinateCommand.GridToWorldPosition(in _sceneLocationEntity, pos),
                    IsBuildingAvailable = check.Invoke(pos)
                };
            }

            _selectedBuilding.OnOccupationCellsChanged(nextStateCells);
        }

        protected override void OnStructureSelected(string structureId)
        {
            // If conveyor or pipe is currently built default building hint should be removed
            if (IsConveyorOrPipe(structureId))
                structureId = string.Empty;

            base.OnStructureSelected(structureId);
        }

        /// <summary>
        /// With an empty body, orientation changes no longer reselect the cell or reproject in this
        /// interactor.
        /// </summary>
        protected override void OnBuildOrientationChanged(CellSide side)
        {
        }


        /// <summary>
        /// With an empty body, the rotate key does nothing in this interactor.
        /// </summary>
        protected override void OnRotationButtonClick(InputAction.CallbackContext context)
        {
        }
        #endregion
    }
}
