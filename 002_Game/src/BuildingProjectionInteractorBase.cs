/*
 * Shared base for the building placement interactors: it follows the selected structure id, the
 * mouse and the rotate key, and keeps a projected footprint under the cursor. Init fetches
 * entities, commands and materials, binds input, and creates the orientation and selected-cell
 * reactive properties. A mouse move is cast to a grid cell, and SelectCell offsets it to the
 * footprint origin and stores it in the selected-cell property. That property calls the subclass's
 * RecalculateOccupationCells while a selector view exists. A new structure id disposes the
 * previous option and view and creates new ones that share the option's reactive properties, and a
 * right click stops placement and asks for build mode to reopen.
 */
using System;
using EntityService;
using InteractorService;
using ModelService;
using UniRx;
using UnityEngine;
using UnityEngine.InputSystem;
using Game.Navigation;
using Services;

namespace Game
{
    /// <summary>
    /// Represents interactions that should take place during player input for building objects.
    /// </summary>
    public abstract class BuildingProjectionInteractorBase : Interactor
    {
#region Members

        protected readonly EntityStorage                        EntityStorage;

        protected readonly CommandService.ICommandStorage       _commandStorage;

        protected readonly InputSystem                          _inputSystem;

        protected readonly IModelStorage                        _modelStorage;
        /// <summary>
        /// Structure models resolve selected ids; transporting models are used only by
        /// IsConveyorOrPipe.
        /// </summary>
        protected readonly IItemModelStorage<StructureModel>    _structureModels;
        protected readonly IItemModelStorage<TransportingStructureModel> _transportingModels;

        private IConstructionSelectionEntity    _selectionEntity;

        /// <summary>
        /// Protected so subclasses can attach their own handlers after base.PrepareInputActions
        /// assigns it.
        /// </summary>
        protected InputAction                   _leftMouseClick;
        private InputAction                     _rightMouseClick;
        private InputAction                     _mousePosition;
        private InputAction                     _rotationButtonClick;

        protected AStarEntity                   _aStarEntity;
        protected SceneLocationEntity           _sceneLocationEntity;

        /// <summary>
        /// The cell where the footprint is anchored, set by SelectCell; changes trigger a
        /// recalculation while the selector view is valid.
        /// </summary>
        protected ReactiveProperty<Vector2Int>  _selectedCellProperty;
        /// <summary>
        /// Current facing of the projection; reset to Forward when the selection is cleared.
        /// </summary>
        protected ReactiveProperty<CellSide>    _orientationProperty;

        protected CreateStructureCommand        _createStructureCommand;
        protected DefineGridCoordinatesCommand  _defineCoordinateCommand;
        protected CastClickRayCommand           _castClickCommand;
        protected CheckBuildingConstructionConditionsCommand _checkConstructionConditionsCommand;

        /// <summary>
        /// Describes the live selector view; it is marked valid only between its creation in
        /// OnStructureSelected and ClearSelectorView, and it gates the cursor handlers.
        /// </summary>
        protected SelectorViewProtocol          _selectorViewProtocol;
        private SelectorView.Factory            _selectorViewFactory;

        private Material _commonViewMaterial;
        private Material _warningViewMaterial;
        private Material _errorViewMaterial;

        protected readonly IFlagsManager        _flags;
        #endregion

#region Abstract

        /// <summary>
        /// Implementations fill the selected option's occupation cells for the current cell and
        /// orientation; the base calls it on cell changes, new selections and orientation changes.
        /// </summary>
        protected abstract void RecalculateOccupationCells();

#endregion

#region API

        /// <summary>
        /// Reads the current screen-space mouse position from the bound action, so it works only
        /// after PrepareInputActions.
        /// </summary>
        protected Vector2 CursorPosition => _mousePosition.ReadValue<Vector2>();

#endregion

        /// <summary>
        /// Null when no structure is selected; on every selection change the old option is disposed
        /// and replaced.
        /// </summary>
        protected SelectedBuildingOption _selectedBuilding = null;
#region Constructor

        public BuildingProjectionInteractorBase(
            EntityStorage entityStorage, 
            IModelStorage modelStorage, 
            SelectorView.Factory selectorFactory,
            InputSystem inputSystem,
            CommandService.ICommandStorage commandStorage,
            IFlagsManager flags)
        {
            EntityStorage = entityStorage;
            _modelStorage = modelStorage;
            _inputSystem = inputSystem;
            _selectorViewFactory = selectorFactory;

            _commandStorage = commandStorage;

            _structureModels = _modelStorage.GetStorage<StructureModel>();
            _transportingModels = modelStorage.GetStorage<TransportingStructureModel>();

            _flags = flags;
        }

#endregion

#region API

        /// <summary>
        /// Must run before any input arrives or Dispose is called, since it assigns the actions and
        /// properties they use.
        /// </summary>
        public override void Init()
        {
            _selectionEntity = EntityStorage.GetSingleByType<IConstructionSelectionEntity>();
            _sceneLocationEntity = EntityStorage.GetSingleByType<SceneLocationEntity>();

            _createStructureCommand = _commandStorage.Get<CreateStructureCommand>();
            _defineCoordinateCommand = _commandStorage.Get<DefineGridCoordinatesCommand>();
            _castClickCommand = _commandStorage.Get<CastClickRayCommand>();
            _checkConstructionConditionsCommand = _commandStorage.Get<CheckBuildingConstructionConditionsCommand>();

            PrepareInputActions();

            GameResourcesStorageEntity storageEntity = EntityStorage.GetSingleByType<GameResourcesStorageEntity>();
            _commonViewMaterial = storageEntity.GetMaterial("building_view_common_material");
            _warningViewMaterial = storageEntity.GetMaterial("building_view_warning_material");
            _errorViewMaterial = storageEntity.GetMaterial("building_view_error_material");

            _aStarEntity = EntityStorage.GetSingleByType<AStarEntity>();

            // The filter skips notifications when nothing is selected, so
            // OnBuildOrientationChanged can use _selectedBuilding without a null check.
            _orientationProperty = new ReactiveProperty<CellSide>(CellSide.Forward).AddTo(CompositeDisposable);
            _orientationProperty
                .Where(x => _selectedBuilding != null)
                .Subscribe(OnBuildOrientationChanged)
                .AddTo(CompositeDisposable);

            _selectedCellProperty = new ReactiveProperty<Vector2Int>().AddTo(CompositeDisposable);
            _selectedCellProperty
                .Where(x => _selectorViewProtocol.IsValid)
                .Subscribe(x => RecalculateOccupationCells())
                .AddTo(CompositeDisposable);

            // OnStructureSelected uses the materials, models and properties prepared above, so
            // this subscription comes last.
            _selectionEntity.SelectedStructureIdProperty
                .Subscribe(OnStructureSelected)
                .AddTo(CompositeDisposable);

            _rotationButtonClick.Enable();
        }
        
        public override void Dispose()
        {
            // Unbinds only the handlers added in the base PrepareInputActions; subclasses remove
            // their own.
            _mousePosition.performed -= OnMousePositionChanged;
            _rightMouseClick.performed -= OnRightMouseButtonClick;
            _rotationButtonClick.performed -= OnRotationButtonClick;
            _rotationButtonClick.Disable();

            ClearSelectorView();

            base.Dispose();
        }

#endregion

#region Implementation

        protected virtual void PrepareInputActions()
        {
            _rightMouseClick = _inputSystem.PlayerInput.RightMouseClick;
            _mousePosition   = _inputSystem.PlayerInput.MousePosition;
            _rotationButtonClick = _inputSystem.PlayerInput.BuildRotationKey;
            _leftMouseClick = _inputSystem.PlayerInput.LeftMouseClick;
            
            _mousePosition.performed += OnMousePositionChanged;
            _rightMouseClick.performed += OnRightMouseButtonClick;
            _rotationButtonClick.performed += OnRotationButtonClick;
        }

        protected virtual void OnStructureSelected(string structureId)
        {
            // The old view and option are released before the new id is examined, so an empty or
            // unknown id leaves nothing on screen.
            ClearSelectorView();
            _selectedBuilding?.Dispose();
            
            if (string.IsNullOrEmpty(structureId) || !_structureModels.HasKey(structureId))
            {
                _selectedBuilding = null;

                // The next selected structure then starts facing Forward.
                _orientationProperty.Value = CellSide.Forward;
            }
            else
            {
                var selectedModel = _structureModels.Get(structureId);
                _selectedBuilding = new SelectedBuildingOption(selectedModel);
                // The cells are computed before the view is created, so the view starts from a
                // filled footprint.
                RecalculateOccupationCells();

                // The view shares the option's cell and availability properties and the
                // orientation property, and it despawns through its own DespawnCommand.
                _selectorViewProtocol = new SelectorViewProtocol()
                {
                    IsValid                 = true,
                    CommonMaterial          = _commonViewMaterial,
                    WarningMaterial         = _warningViewMaterial,
                    ErrorMaterial           = _errorViewMaterial,
                    CellScale               = _sceneLocationEntity.CellSize,
                    OccupiedCells           = _selectedBuilding.OccupiedCellsProperty,
                    DespawnCommand          = new ReactiveCommand(),
                    OrientationProperty     = _orientationProperty,
                    IsBuildingAvailableProperty = _selectedBuilding.IsBuildingAvailableProperty
                };
                _selectorViewFactory.Create(_selectorViewProtocol);
            }
        }

        protected virtual void OnRotationButtonClick(InputAction.CallbackContext context)
        {
            if (_selectedBuilding == null)
                return;
            
            // Next() moves to the following facing; the orientation subscription then re-centres
            // and reprojects.
            _orientationProperty.Value = _orientationProperty.Value.Next();
        }

        protected virtual void SelectCell(Vector2Int cursorGridPos)
        {
            CellSide orientation = _orientationProperty.Value;
            // Centres the footprint on the cursor by subtracting half the building size along the
            // oriented axes, using integer division. Example: size (3,2) with x axis (1,0) and y
            // axis (0,1) moves cursor (10,10) to (9,9). Requires a selected building.
            _selectedCellProperty.Value = cursorGridPos
                           - (_selectedBuilding.BuildingSize.x / 2) * orientation.GetXOrth()
                           - (_selectedBuilding.BuildingSize.y / 2) * orientation.GetYOrth();
        }

        protected bool IsConveyorOrPipe(string id) 
            => _transportingModels.HasKey(id) && _transportingModels.Get(id).IsConveyorOrPipe();

        protected void DropSelection(bool needReopenBuildMode = false)
        {
            // The stored request is read by the build selection state to restore the cached
            // category index.
            if (needReopenBuildMode)
            {
                var gameplayEntity = EntityStorage.GetSingleByType<GameplayEntity>();
                gameplayEntity.Stats.Set("need_reopen_build_mode", true);
            }

            // Placement ends through a command looked up by name in the command storage.
            _commandStorage.Execute("StopBuildingPlacementCommand");
        }

        private void OnRightMouseButtonClick(InputAction.CallbackContext callbackContext) => DropSelection(true);

        private void OnMousePositionChanged(InputAction.CallbackContext callbackContext)
        {
            // Cursor moves are ignored while no selector view exists or the cast misses the grid.
            if (_selectorViewProtocol.IsValid && TryRayToPlaneAtMousePosition(out Vector2Int worldGridPos))
            {
                SelectCell(worldGridPos);
            }
        }

        private bool TryRayToPlaneAtMousePosition(out Vector2Int worldGridPos) => _castClickCommand.ScreenPointToGridPos(_mousePosition.ReadValue<Vector2>(),
                                                                                                               _defineCoordinateCommand,
                                                                                                               _sceneLocationEntity,
                                                                                                               out worldGridPos);

        private void ClearSelectorView()
        {
            if (_selectorViewProtocol.IsValid)
            {
                // The view is despawned and its command disposed before the protocol is reset to
                // default, which clears the validity gate used by the cursor and cell handlers.
                _selectorViewProtocol.DespawnCommand.Execute();
                _selectorViewProtocol.DespawnCommand.Dispose();

                _selectorViewProtocol = default;
            }
        }

        protected virtual void OnBuildOrientationChanged(CellSide side)
        {
            // The cursor is cast again so the rotated footprint is re-centred on it before
            // reprojecting.
            TryRayToPlaneAtMousePosition(out Vector2Int gridPos);

            SelectCell(gridPos);

            RecalculateOccupationCells();
        }
#endregion
    }
}
