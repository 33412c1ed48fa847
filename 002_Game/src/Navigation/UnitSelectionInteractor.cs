/*
 * Lets the player pick a unit with a left click and send it to a clicked point; a right click
 * clears the pick. Init looks up the camera in entity storage and hooks both click actions. Both
 * handlers share the selected-unit field. Dispose unhooks the handlers, so Init must have run
 * before Dispose.
 */
using InteractorService;
using Game.Units;
using UnityEngine;
using UnityEngine.InputSystem;
using Physics = UnityEngine.Physics;

namespace Game.Navigation
{
    public class UnitSelectionInteractor : Interactor
    {
        private readonly InputSystem _inputSystem;
        private readonly EntityService.EntityStorage _entityStorage;
        
        private InputAction _leftMouseClick;
        private InputAction _rightMouseClick;
        private InputAction _mousePosition;
        private Camera _camera;
        
        private UnitView _selectedUnit;
        
        private const string UnitLayer = "Unit";

        public UnitSelectionInteractor(InputSystem inputSystem, EntityService.EntityStorage entityStorage)
        {
            _inputSystem = inputSystem;
            _entityStorage = entityStorage;
        }

        public override void Init()
        {
            base.Init();
            
            // Needs a CameraEntity already in storage, and the camera is read only here, so a
            // camera swapped in later is not used.
            _camera = _entityStorage.GetSingleByType<CameraEntity>().Camera;
            
            _leftMouseClick = _inputSystem.PlayerInput.LeftMouseClick;
            _rightMouseClick = _inputSystem.PlayerInput.RightMouseClick;
            _mousePosition = _inputSystem.PlayerInput.MousePosition;
            
            _leftMouseClick.performed += OnLeftMouseButtonClick;
            _rightMouseClick.performed += OnRightMouseButtonClick;
        }

        private void OnLeftMouseButtonClick(InputAction.CallbackContext obj)
        {
            var ray = _camera.ScreenPointToRay(_mousePosition.ReadValue<Vector2>());

            // A hit beyond 500 units, or no hit at all, is ignored. With nothing selected, a click
            // on a Unit-layer collider selects that unit. With a unit selected, any hit point,
            // including another unit, becomes its destination, so switching units takes a right
            // click first.
            if (Physics.Raycast(ray, out var hit, 500f))
            {
                //If there is no selected unit and unit clicked run unit selection
                if (_selectedUnit == null && hit.collider.gameObject.layer == LayerMask.NameToLayer(UnitLayer))
                {
                    // If the collider has no UnitView, GetComponent gives null and nothing stays
                    // selected.
                    _selectedUnit = hit.collider.GetComponent<UnitView>();
                }
                //If selected unit run selection moving at the pointer
                else if (_selectedUnit != null)
                {
                    _selectedUnit.AIPath.destination = hit.point;
                }
            }
        }

        private void OnRightMouseButtonClick(InputAction.CallbackContext obj) => _selectedUnit = null;

        public override void Dispose()
        {
            // Removes exactly the handlers added in Init, so the input actions no longer call into
            // this interactor.
            _rightMouseClick.performed -= OnRightMouseButtonClick;
            _leftMouseClick.performed -= OnLeftMouseButtonClick;
            
            base.Dispose();
        }
    }
}
