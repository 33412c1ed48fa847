/*
 * Moves and zooms a camera rig from input. Mouse drag on the ground plane y = 0, arrow keys, focus
 * calls and target tracking all write a target position, _newPosition. Tick clamps that target and
 * eases the container toward it each frame. Scroll zoom changes orthographic size or the camera's
 * local z directly, optionally shifting the container so the ground point under the cursor stays
 * put. Init must run first: it finds the CameraView, wires input actions and the camera-block
 * flag, and registers for ticks, which Dispose undoes.
 */
using System.Linq;
using System.Collections.Generic;
using Game.UserData;
using Services;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Zenject;

namespace Game
{
    public class CameraEntity : EntityService.IEntity, ITickable, IInitializableEntity
    {
        /// <summary>
        /// A fixed id, so every instance reports the same Guid.
        /// </summary>
        public string Guid => "CameraEntity";

        private readonly InputSystem _inputSystem;
        private readonly TickableManager _tickableManager;
        private readonly SettingsData _settingsData;
        private readonly IFlagsManager _flags;
        private readonly EntityService.EntityStorage _entityStorage;
        
        private InputAction _moveAction;
        private InputAction _scrollAction;
        private InputAction _mousePosition;
        
        private CameraView _cameraView;
        
        /// <summary>
        /// The ground plane faces up through the origin; all cursor and viewport-centre rays are
        /// intersected with it to turn screen points into world points.
        /// </summary>
        private Plane _plane;

        public Camera Camera => _cameraView.Camera;

        /// <summary>
        /// Set on every container move through CameraContainerPosition, so observers follow both
        /// lerped and instant moves.
        /// </summary>
        private readonly Vector3ReactiveProperty _cameraContainerPositionProperty = new Vector3ReactiveProperty();
        public IReadOnlyReactiveProperty<Vector3> CameraContainerPositionProperty => _cameraContainerPositionProperty;
        
        private readonly Vector3ReactiveProperty _cameraPositionProperty = new Vector3ReactiveProperty();
        public IReadOnlyReactiveProperty<Vector3> CameraPositionProperty => _cameraPositionProperty;

        private Transform CameraContainerTransform => _cameraView.CameraContainer;
        
        private Vector3 CameraContainerPosition
        {
            get => CameraContainerTransform.position;
            set
            {
                CameraContainerTransform.position = value;
                _cameraContainerPositionProperty.Value = value;
            }
        }
        
        /// <summary>
        /// The setter writes the local position but publishes the resulting world position, so
        /// CameraPositionProperty holds world coordinates.
        /// </summary>
        private Vector3 CameraLocalPosition
        {
            get => _cameraView.Camera.transform.localPosition;
            set
            {
                _cameraView.Camera.transform.localPosition = value;
                _cameraPositionProperty.Value = _cameraView.Camera.transform.position;
            }
        }
        
        /// <summary>
        /// _newPosition is the target the container eases toward in Tick; drag, arrow keys, zoom,
        /// focus and tracking write it rather than moving the container themselves.
        /// </summary>
        private Vector3 _newPosition;
        private Vector3 _dragStartPosition;
        private Vector3 _dragCurrentPosition;
        private bool _dragActive;

        private bool _cameraControlsBlocked = false;
        private CompositeDisposable _compositeDisposable = new CompositeDisposable(); 

        public CameraEntity(InputSystem inputSystem, TickableManager tickableManager, SettingsData settingsData,
            IFlagsManager flags, EntityService.EntityStorage entityStorage)
        {
            _inputSystem = inputSystem;
            _tickableManager = tickableManager;
            _settingsData = settingsData;
            _flags = flags;
            _entityStorage = entityStorage;
        }

        public void Init()
        {
            _moveAction = _inputSystem.PlayerInput.CameraMovement;
            _scrollAction = _inputSystem.PlayerInput.MouseZoom;
            _mousePosition = _inputSystem.PlayerInput.MousePosition;
            
            // Requires the CameraView component on the main camera's grandparent; this throws if
            // Camera.main or either parent is missing.
            _cameraView = Camera.main.transform.parent.parent.GetComponent<CameraView>();
            
            if (_cameraView.UseOrthographic)
            {
                _cameraView.Camera.orthographic = true;
            }
            else
            {
                _cameraView.Camera.orthographic = false;
                _cameraView.Camera.nearClipPlane = 0.1f;
            }
            
            _plane = new Plane(Vector3.up, Vector3.zero);

            // Seeding the target with the current position keeps the first Tick from sliding the
            // camera anywhere.
            _newPosition = CameraContainerPosition;

            _moveAction.Enable();
            // Only started is wired at first; OnMoveStarted swaps in the canceled and
            // mouse-position handlers for the length of one drag.
            _moveAction.started += OnMoveStarted;
            
            _scrollAction.Enable();
            _scrollAction.performed += ScrollActionOnPerformed;
            
            // Mirrors BlockCameraControlsFlag; it gates drag updates, scroll zoom and arrow keys,
            // but not drag start, focus calls, SetZoom or target tracking.
            _flags.GetOrCreateFlagReactiveProperty<BlockCameraControlsFlag>()
                .Subscribe(x => _cameraControlsBlocked = x)
                .AddTo(_compositeDisposable);
            
            _tickableManager.Add(this);
        }

        /// <summary>
        /// Removing canceled and performed handlers that were never added is a no-op for C# events,
        /// so Dispose works whether or not a drag is in progress.
        /// </summary>
        public void Dispose()
        {
            _compositeDisposable.Dispose();
            
            _moveAction.started -= OnMoveStarted;
            _moveAction.canceled -= OnMoveCancelled;
            _mousePosition.performed -= OnUpdateMousePosition;
            _moveAction.Disable();
            
            _scrollAction.Disable();
            _scrollAction.performed -= ScrollActionOnPerformed;

            _tickableManager.Remove(this);
        }

        /// <summary>
        /// The drag target is container + start − current, which keeps the ground point grabbed at
        /// drag start under the cursor. Example: container (0,0,0), start (10,0,10), cursor over
        /// (12,0,10) gives target (−2,0,0), which is within the clamp range.
        /// </summary>
        private void OnUpdateMousePosition(InputAction.CallbackContext context)
        {
            if (!_dragActive || _cameraControlsBlocked) return;

            Ray ray = _cameraView.Camera.ScreenPointToRay(Input.mousePosition);

            if (_plane.Raycast(ray, out float distance))
            {
                _dragCurrentPosition = ray.GetPoint(distance);

                _newPosition = SetNewPosition(CameraContainerPosition + _dragStartPosition - _dragCurrentPosition);
            }
        }

        /// <summary>
        /// A press over UI starts no drag. If the cursor ray misses the ground plane, the previous
        /// start point is kept but the drag still begins.
        /// </summary>
        private void OnMoveStarted(InputAction.CallbackContext context)
        {
            if (IsPointerOverUIObject()) return;

            Ray ray = _cameraView.Camera.ScreenPointToRay(Input.mousePosition);

            if (_plane.Raycast(ray, out float distance))
            {
                _dragStartPosition = ray.GetPoint(distance);
            }

            _dragActive = true;

            // Removing the started handler until cancel prevents a second start mid-drag;
            // OnMoveCancelled restores it.
            _moveAction.started -= OnMoveStarted;
            _moveAction.canceled += OnMoveCancelled;
            _mousePosition.performed += OnUpdateMousePosition;
        }

        private void OnMoveCancelled(InputAction.CallbackContext context)
        {
            _dragActive = false;

            _moveAction.started += OnMoveStarted;
            _moveAction.canceled -= OnMoveCancelled;
            _mousePosition.performed -= OnUpdateMousePosition;
        }

        /// <summary>
        /// scrollValue is the negated vertical wheel value and both zoom methods subtract it, so
        /// positive y enlarges the orthographic size or raises the local z.
        /// </summary>
        private void ScrollActionOnPerformed(InputAction.CallbackContext context)
        {
            if(_cameraControlsBlocked) return;
            if (IsPointerOverUIObject()) return; // скроллинг над UI объекты запрещен

            Vector2 value = context.ReadValue<Vector2>();

            // Направление прокрутки (инвертировано)
            float scrollValue = -value.y;

            if (_cameraView.UseOrthographic)
            {
                UpdateOrthographicZoom(scrollValue);
            }
            else
            {
                UpdatePerspectiveZoom(scrollValue);
            }
        }

        // Метод для ортографической камеры
        private void UpdateOrthographicZoom(float scrollValue)
        {
            // The size change is scrollValue × ZoomSpeed × the MouseLevel setting, clamped to
            // [MinOrthoSize, MaxOrthoSize]. Example: size 10, y = 1 (scrollValue −1), ZoomSpeed 5
            // and MouseLevel 1 give 15.
            if (_cameraView.ChangePositionOnZoom)
            {
                Ray ray = _cameraView.Camera.ScreenPointToRay(Input.mousePosition);
                _plane.Raycast(ray, out float distance);
                Vector3 mousePos = ray.GetPoint(distance);

                _cameraView.Camera.orthographicSize = Mathf.Clamp(
                    _cameraView.Camera.orthographicSize - scrollValue * _cameraView.ZoomSpeed * _settingsData.MouseLevel.Value,
                    _cameraView.MinOrthoSize,
                    _cameraView.MaxOrthoSize
                );

                Ray ray2 = _cameraView.Camera.ScreenPointToRay(Input.mousePosition);
                _plane.Raycast(ray2, out distance);
                Vector3 mousePosAfter = ray2.GetPoint(distance);

                // Shifting by the before/after difference of the ground point under the cursor
                // keeps that point fixed on screen. The container is moved directly and
                // _newPosition is synced, so Tick's lerp does not pull it back.
                CameraContainerPosition += mousePos - mousePosAfter;
                _newPosition = CameraContainerPosition;
            }
            else
            {
                _cameraView.Camera.orthographicSize = Mathf.Clamp(
                    _cameraView.Camera.orthographicSize - scrollValue * _cameraView.ZoomSpeed * _settingsData.MouseLevel.Value,
                    _cameraView.MinOrthoSize,
                    _cameraView.MaxOrthoSize
                );
            }
        }

        // Метод для перспективной камеры
        private void UpdatePerspectiveZoom(float scrollValue)
        {
            // Uses the same anchoring scheme as the orthographic zoom, but moves the camera along
            // its local z using ZoomSpeedPerspective, clamped to [MinPerspectiveZoom,
            // MaxPerspectiveZoom].
            if (_cameraView.ChangePositionOnZoom)
            {
                Ray ray = _cameraView.Camera.ScreenPointToRay(Input.mousePosition);
                _plane.Raycast(ray, out float distance);
                Vector3 mousePos = ray.GetPoint(distance);

                Vector3 localPos = CameraLocalPosition;

                float newZ = Mathf.Clamp(
                    localPos.z - scrollValue * _cameraView.ZoomSpeedPerspective * _settingsData.MouseLevel.Value,
                    _cameraView.MinPerspectiveZoom,
                    _cameraView.MaxPerspectiveZoom
                );

                localPos.z = newZ;
                CameraLocalPosition = localPos;

                Ray ray2 = _cameraView.Camera.ScreenPointToRay(Input.mousePosition);
                _plane.Raycast(ray2, out distance);
                Vector3 mousePosAfter = ray2.GetPoint(distance);

                CameraContainerPosition += mousePos - mousePosAfter;
                _newPosition = CameraContainerPosition;
            }
            else
            {
                Vector3 localPos = CameraLocalPosition;

                float newZ = Mathf.Clamp(
                    localPos.z - scrollValue * _cameraView.ZoomSpeedPerspective * _settingsData.MouseLevel.Value,
                    _cameraView.MinPerspectiveZoom,
                    _cameraView.MaxPerspectiveZoom
                );

                localPos.z = newZ;
                CameraLocalPosition = localPos;
            }
        }

        /// <summary>
        /// Only sets the target; Tick then clamps it and eases the container there over the
        /// following frames.
        /// </summary>
        public void FocusOnPosition(Vector3 targetWorldPosition)
        {
            _newPosition = targetWorldPosition + _cameraView.UnitTrackOffset; // Учёт смещения
        }

        /// <summary>
        /// Raycasts through every EventSystem raycaster at the mouse position and returns true if
        /// any hit object is on the layer named "UI"; hits on other layers don't count.
        /// </summary>
        public bool IsPointerOverUIObject()
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current)
            {
                position = new Vector2(Input.mousePosition.x, Input.mousePosition.y)
            };
            
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);
            return results.Any(result => result.gameObject.layer == _uiLayer);
        }

        /// <summary>
        /// Resolved once when the object is created; NameToLayer yields −1 if no such layer exists,
        /// and then no hit can match.
        /// </summary>
        private int _uiLayer = LayerMask.NameToLayer("UI");
        
        public void Tick()
        {
            // Unscaled time keeps keyboard movement and easing running when Time.timeScale is 0 or
            // changed.
            var deltaTime = Time.unscaledDeltaTime;

            // Управление стрелками
            if (!_cameraControlsBlocked && Input.GetKey(KeyCode.UpArrow))
            {
                // Arrow keys move along world diagonals: up adds MoveSpeed × dt to both x and z,
                // and left subtracts from x while adding to z. Up wins over down and left over
                // right, while one vertical and one horizontal key combine.
                _newPosition.x += _cameraView.MoveSpeed * deltaTime;
                _newPosition.z += _cameraView.MoveSpeed * deltaTime;
            }
            else if (!_cameraControlsBlocked && Input.GetKey(KeyCode.DownArrow))
            {
                _newPosition.x -= _cameraView.MoveSpeed * deltaTime;
                _newPosition.z -= _cameraView.MoveSpeed * deltaTime;
            }

            if (!_cameraControlsBlocked && Input.GetKey(KeyCode.LeftArrow))
            {
                _newPosition.x -= _cameraView.MoveSpeed * deltaTime;
                _newPosition.z += _cameraView.MoveSpeed * deltaTime;
            }
            else if (!_cameraControlsBlocked && Input.GetKey(KeyCode.RightArrow))
            {
                _newPosition.x += _cameraView.MoveSpeed * deltaTime;
                _newPosition.z -= _cameraView.MoveSpeed * deltaTime;
            }

            // Clamps the target's x and z to [−130, 0]; y is left unchanged.
            SetNewPosition(_newPosition);
            
            // Runs after the clamp and overwrites _newPosition every frame while a
            // CameraTargetEntity exists, so tracking takes precedence over keys, drag and focus.
            if (_entityStorage.HasByType<CameraTargetEntity>())
            {
                var target = _entityStorage.GetSingleByType<CameraTargetEntity>();
                SetLookPosition(target.TargetTransform.position);
            }
            
            // Exponential easing: each frame covers deltaTime × MovementSensitivity of the
            // remaining gap, so 0.02 s × 1 closes 2%. A product of 1 or more snaps to the target
            // because Vector3.Lerp clamps t.
            CameraContainerPosition = Vector3.Lerp(CameraContainerPosition, _newPosition, deltaTime * _cameraView.MovementSensitivity);
            
        }

        // Метод для установки позиции камеры по мировой позиции
        public void SetLookPosition(Vector3 targetPos)
        {
            // The viewport-centre ray hits the ground at the point the camera looks at, and
            // shifting by target minus that point centres the target. Example: look point (5,0,5)
            // and target (8,0,5) move the target container position +3 on x.
            Ray ray = _cameraView.Camera.ViewportPointToRay(0.5f * Vector2.one);
            _plane.Raycast(ray, out float distance);
            Vector3 lookPoint = ray.GetPoint(distance);

            Vector3 offset = targetPos - lookPoint;
            _newPosition = CameraContainerPosition + offset;
        }

        /// <summary>
        /// Maps zoomPercent linearly from min (0) to max (1), and Mathf.Lerp clamps it to that
        /// range; orthographic 2..20 at 0.5 gives 11. Only the perspective branch publishes through
        /// CameraPositionProperty.
        /// </summary>
        public void SetZoom(float zoomPercent)
        {
            if (_cameraView.UseOrthographic)
            {
                _cameraView.Camera.orthographicSize = Mathf.Lerp(_cameraView.MinOrthoSize, _cameraView.MaxOrthoSize, zoomPercent);
            }
            else
            {
                Vector3 localPos = _cameraView.Camera.transform.localPosition;
                float newZ = Mathf.Lerp(_cameraView.MinPerspectiveZoom, _cameraView.MaxPerspectiveZoom, zoomPercent);
                localPos.z = newZ;
                CameraLocalPosition = localPos;
            }
        }

        /// <summary>
        /// Stores the clamped target itself, so callers don't need to assign the return value.
        /// </summary>
        private Vector3 SetNewPosition(Vector3 value)
        {
            _newPosition = new Vector3(Mathf.Clamp(value.x, minClamp, maxClamp), value.y, Mathf.Clamp(value.z, minClamp, maxClamp));

            return _newPosition;
        }

        /// <summary>
        /// World-unit bounds applied to the target's x and z.
        /// </summary>
        private float minClamp = -130f;
        private float maxClamp = 0;
    }
}
