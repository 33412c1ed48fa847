/*
 * Lets the player switch a demolish mode on and off, then press, drag and release the left mouse
 * button over the grid to clear one cell or a rectangle of cells. Init fetches the commands and
 * the scene entity, builds a hidden cube that marks the hovered cell or the dragged zone, and
 * binds the toggle key and the window button. SwitchActivity attaches the mouse handlers and a
 * camera-blocking flag, and DisableDemolishMode detaches them. The press, move and release
 * handlers share the drag state: the corner cells, the start world point and the dragging bool.
 */
using System;
using CommandService;
using EntityService;
using InteractorService;
using Services;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game
{
    public class DemolishInteractor : Interactor
    {
        /// <summary>
        /// Reads the reactive mode value; Dispose uses it to decide whether the mode still has to
        /// be turned off.
        /// </summary>
        public bool IsDemolishModeActivated => _isDemolishModeActiveProperty.Value;

        /// <summary>
        /// Reads the pointer on demand instead of from a callback context, so click, key and button
        /// handlers all see the current screen position.
        /// </summary>
        private Vector2 CursorPosition => _mousePosition.ReadValue<Vector2>();

        private readonly InputSystem _inputSystem;
        private readonly EntityStorage _entityStorage;
        /// <summary>
        /// Starts false. UniRx raises no notification when the same value is set again, so
        /// OnDemolishModeChanged runs only on real changes.
        /// </summary>
        private readonly BoolReactiveProperty _isDemolishModeActiveProperty = new BoolReactiveProperty(false);
        private readonly ICommandStorage _commandStorage;
        private readonly IFlagsManager _flagsManager;
        private readonly IUIService _uiService;
        /// <summary>
        /// Marker cube for the hovered cell or dragged zone; PrepareZoneViewObject creates it and
        /// Dispose destroys it.
        /// </summary>
        private Transform _demolitionZoneView;
        private InputAction _leftMouseClick;
        private InputAction _rightMouseClick;
        private InputAction _mousePosition;
        private InputAction _leftMouseRelease;
        private InputAction _demolishKey;
        private CastClickRayCommand _castClickCommand;
        private DefineGridCoordinatesCommand _defineGridCoordinatesCommand;
        private DemolishStructuresCommand _demolishCommand;
        private SceneLocationEntity _sceneEntity;
        /// <summary>
        /// The start and end cells are the inclusive corners of the drag rectangle, and the start
        /// world point is cached so UpdateZoneView converts only the end cell on each move.
        /// </summary>
        private Vector2Int _startGridPos;
        private Vector3 _startWorldPos;
        private Vector2Int _endGridPos;
        /// <summary>
        /// True only between a press that hit the grid and its release.
        /// </summary>
        private bool _isMouseDragging = false;
        /// <summary>
        /// AddFlag returns these tokens, and they are kept so the same flag instances can be
        /// removed later.
        /// </summary>
        private Guid _cameraBlockingFlag;
        private Guid _uiClicksBlockingFlag;
        private UIDemolishWindow _window;

        public DemolishInteractor(
            ICommandStorage commandStorage,
            EntityStorage entityStorage,
            InputSystem inputSystem,
            IFlagsManager flagsManager,
            IUIService uiService)
        {
            _commandStorage = commandStorage;
            _entityStorage = entityStorage;
            _inputSystem = inputSystem;
            _flagsManager = flagsManager;
            _uiService = uiService;
        }

        /// <summary>
        /// The commands and scene entity are fetched first because every handler bound below
        /// reaches them through TryCastClick and the grid conversion.
        /// </summary>
        public override void Init()
        {
            base.Init();

            _castClickCommand = _commandStorage.Get<CastClickRayCommand>();
            _defineGridCoordinatesCommand = _commandStorage.Get<DefineGridCoordinatesCommand>();
            _demolishCommand = _commandStorage.Get<DemolishStructuresCommand>();
            _sceneEntity = _entityStorage.GetSingleByType<SceneLocationEntity>();

            PrepareZoneViewObject();

            _leftMouseClick = _inputSystem.PlayerInput.LeftMouseClick;
            _rightMouseClick = _inputSystem.PlayerInput.RightMouseClick;
            _mousePosition = _inputSystem.PlayerInput.MousePosition;
            _leftMouseRelease = _inputSystem.PlayerInput.LeftMouseRelease;
            _demolishKey = _inputSystem.PlayerInput.DemolishKey;
            _demolishKey.performed += SwitchActivity;
            _demolishKey.Enable();

            // UniRx pushes the current value when the subscription is made, so
            // OnDemolishModeChanged runs once here with false.
            _isDemolishModeActiveProperty.Subscribe(OnDemolishModeChanged);

            _window = _uiService.Show<UIDemolishWindow>();
            // Moves the window to first among its siblings, which in Unity UI draws it beneath the
            // later ones.
            _window.transform.SetAsFirstSibling();
            // The button passes a default context, which SwitchActivity never reads.
            _window.ButtonsProvider.Subscribe("demolish", () => SwitchActivity(default));
        }

        private void PrepareZoneViewObject()
        {
            var zoneViewObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _demolitionZoneView = zoneViewObject.transform;

            var gameResources = _entityStorage.GetSingleByType<GameResourcesStorageEntity>();
            _demolitionZoneView.GetComponent<Renderer>().sharedMaterial = gameResources.GetMaterial("building_view_error_material");

            // The primitive comes with a collider; once it is removed, physics queries cannot hit
            // the marker. Unity defers Destroy to the end of the frame.
            UnityEngine.Object.Destroy(_demolitionZoneView.GetComponent<Collider>());

            _demolitionZoneView.gameObject.SetActive(false);
        }

        /// <summary>
        /// The UI-click flag is removed on every change and added back only when the mode turns on,
        /// so at most one token is held. Turning the mode on also clears the selected building and
        /// sets the category index to -1, the value the build tab code uses for no category.
        /// </summary>
        private void OnDemolishModeChanged(bool isActive)
        {
            _flagsManager.RemoveFlag<UiClicksDisableFlag>(_uiClicksBlockingFlag);

            if (isActive)
            {
                _uiClicksBlockingFlag = _flagsManager.AddFlag<UiClicksDisableFlag>();

                _entityStorage
                    .GetSingleByType<IConstructionSelectionEntity>()
                    .CurrentSelectionBuilding = null;

                _entityStorage
                    .GetSingleByType<GameplayEntity>()
                    .Stats
                    .Set("gameplay_build_mode_category_index", -1);
            }
        }

        /// <summary>
        /// Flips the current mode. Turning it on subscribes the mouse handlers once per activation,
        /// blocks the camera, and places the one-cell marker under the cursor at once, so the
        /// player does not have to move the mouse first.
        /// </summary>
        private void SwitchActivity(InputAction.CallbackContext context)
        {
            var newActivityState = !_isDemolishModeActiveProperty.Value;
            _window.ActivateHelp(newActivityState);

            if (newActivityState)
            {
                _isDemolishModeActiveProperty.Value = true;

                _leftMouseClick.started += MouseDragStarted;
                _leftMouseRelease.performed += MouseDragEnded;
                _mousePosition.performed += OnMousePositionChanged;
                _rightMouseClick.performed += DisableDemolishMode;

                _cameraBlockingFlag = _flagsManager.AddFlag<BlockCameraControlsFlag>();

                // 2 × (1, 0.5, 1) gives (2, 1, 2), the one-cell footprint. UpdateZoneView uses the
                // same factor 2, so n cells along an axis span 2n units.
                _demolitionZoneView.localScale = 2 * new Vector3(1, 0.5f, 1);

                if (TryCastClick(CursorPosition, out var gridPosition))
                {
                    HighlightCell(gridPosition);
                }
                else
                {
                    _demolitionZoneView.gameObject.SetActive(false);
                }
            }
            else
            {
                DisableDemolishMode(default);
            }
        }

        /// <summary>
        /// Right-click is also bound here, so it leaves the mode too. Setting the value to false
        /// fires OnDemolishModeChanged, which removes the UI-click flag.
        /// </summary>
        private void DisableDemolishMode(InputAction.CallbackContext context)
        {
            _window.ActivateHelp(false);
            _isDemolishModeActiveProperty.Value = false;
            _leftMouseClick.started -= MouseDragStarted;
            _leftMouseRelease.performed -= MouseDragEnded;
            _mousePosition.performed -= OnMousePositionChanged;
            _rightMouseClick.performed -= DisableDemolishMode;

            _flagsManager.RemoveFlag<BlockCameraControlsFlag>(_cameraBlockingFlag);

            _demolitionZoneView.gameObject.SetActive(false);
        }

        /// <summary>
        /// During a drag, the end cell updates only while the pointer is over the grid, so the last
        /// valid cell is kept. Otherwise the marker follows the hovered cell or hides.
        /// </summary>
        private void OnMousePositionChanged(InputAction.CallbackContext callbackContext)
        {
            if (_isMouseDragging)
            {
                if (TryCastClick(CursorPosition, out var gridPosition))
                {
                    _endGridPos = gridPosition;
                    UpdateZoneView();
                }
            }
            else
            {
                if (TryCastClick(CursorPosition, out var gridPosition))
                    HighlightCell(gridPosition);
                else
                    _demolitionZoneView.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A press that misses the grid starts no drag, so its release clears nothing. The end is
        /// reset to the start so a click without movement clears one cell.
        /// </summary>
        private void MouseDragStarted(InputAction.CallbackContext context)
        {
            var position = CursorPosition;
            _isMouseDragging = TryCastClick(position, out _startGridPos);
            if (!_isMouseDragging)
                return;

            _endGridPos = _startGridPos;

            // World centre of the start cell; UpdateZoneView uses it as one end of the midpoint.
            _startWorldPos = _defineGridCoordinatesCommand.GridToWorldPosition(_sceneEntity, _startGridPos);

            _demolitionZoneView.gameObject.SetActive(true);
        }

        /// <summary>
        /// Converts a screen point to a grid cell. Callers use gridPos only when this returns true.
        /// </summary>
        private bool TryCastClick(Vector2 screenPos, out Vector2Int gridPos)
        {
            return _castClickCommand.ScreenPointToGridPos(
                screenPos,
                _defineGridCoordinatesCommand,
                _sceneEntity,
                out gridPos);
        }

        /// <summary>
        /// A release with no valid drag behind it is ignored. The drag flag is cleared and the
        /// marker hidden before the demolish command runs.
        /// </summary>
        private void MouseDragEnded(InputAction.CallbackContext context)
        {
            if (!_isMouseDragging)
                return;

            _isMouseDragging = false;

            _demolitionZoneView.gameObject.SetActive(false);

            // For example, a press and release on (3,4) with no move gives ClearCell((3,4)).
            // Dragging to (5,2) gives ClearZone((3,4),(5,2)).
            if (_startGridPos == _endGridPos)
                _demolishCommand.ClearCell(_startGridPos);
            else
                _demolishCommand.ClearZone(_startGridPos, _endGridPos);
        }

        /// <summary>
        /// An active mode is turned off before base.Dispose, so the mouse handlers and the camera
        /// and UI-click flags are released while the subscriptions still work.
        /// </summary>
        public override void Dispose()
        {
            _window.Hide();

            // The key handler is detached first so the mode cannot be toggled again during
            // teardown.
            _demolishKey.performed -= SwitchActivity;

            if (IsDemolishModeActivated)
                DisableDemolishMode(default);
            base.Dispose();

            // The cube is destroyed only after DisableDemolishMode has finished using it, and the
            // property is disposed after its last write.
            UnityEngine.Object.Destroy(_demolitionZoneView.gameObject);

            _isDemolishModeActiveProperty.Dispose();
            _demolishKey.Disable();
        }

        /// <summary>
        /// Centres the cube between the two corner cells and sizes it by the inclusive cell count,
        /// with Abs handling any drag direction. For example, start (1,1) and end (3,2) span 3×2
        /// cells, giving scale (6, 1, 4).
        /// </summary>
        private void UpdateZoneView()
        {
            var zoneWorldPos = _defineGridCoordinatesCommand.GridToWorldPosition(_sceneEntity, _endGridPos);
            _demolitionZoneView.position = Vector3.Lerp(_startWorldPos, zoneWorldPos, 0.5f);
            _demolitionZoneView.localScale = 2 * new Vector3(
                Mathf.Abs(_endGridPos.x - _startGridPos.x) + 1,
                0.5f,
                Mathf.Abs(_endGridPos.y - _startGridPos.y) + 1);
        }

        /// <summary>
        /// Resets the marker to one cell, moves it to that cell's world position and shows it.
        /// </summary>
        private void HighlightCell(Vector2Int gridPos)
        {
            _demolitionZoneView.localScale = 2 * new Vector3(1, 0.5f, 1);
            _demolitionZoneView.position = _defineGridCoordinatesCommand.GridToWorldPosition(_sceneEntity, gridPos);
            _demolitionZoneView.gameObject.SetActive(true);
        }
    }
}
