// The class that Unity generates from the game's input actions asset (map "PlayerInput"); the asset is not in the
// repository, so each binding is read from how the game uses its action.
using System;
using UnityEngine.InputSystem;

public class InputSystem : IDisposable
{
    private readonly InputAction _mousePosition = new InputAction("MousePosition", InputActionType.Value, "<Mouse>/position");
    private readonly InputAction _leftMouseClick = new InputAction("LeftMouseClick", InputActionType.Button, "<Mouse>/leftButton");
    private readonly InputAction _rightMouseClick = new InputAction("RightMouseClick", InputActionType.Button, "<Mouse>/rightButton");
    private readonly InputAction _leftMouseHold = new InputAction("LeftMouseHold", InputActionType.Button, "<Mouse>/leftButton");
    private readonly InputAction _leftMouseRelease = new InputAction("LeftMouseRelease", InputActionType.Button, "<Mouse>/leftButton", "Press(behavior=1)");
    // The left-button drag pans the camera: the drag placement and the demolish modes block camera controls for that reason.
    private readonly InputAction _cameraMovement = new InputAction("CameraMovement", InputActionType.Button, "<Mouse>/leftButton");
    private readonly InputAction _mouseZoom = new InputAction("MouseZoom", InputActionType.Value, "<Mouse>/scroll");
    private readonly InputAction _buildModeKey = new InputAction("BuildModeKey", InputActionType.Button, "<Keyboard>/b");
    private readonly InputAction _buildRotationKey = new InputAction("BuildRotationKey", InputActionType.Button, "<Keyboard>/r");
    private readonly InputAction _demolishKey = new InputAction("DemolishKey", InputActionType.Button, "<Keyboard>/x");

    public PlayerInputActions PlayerInput => new PlayerInputActions(this);

    /// <summary>
    /// The generated Dispose destroys the asset, which disables its actions.
    /// </summary>
    public void Dispose()
    {
        _mousePosition.Disable();
        _leftMouseClick.Disable();
        _rightMouseClick.Disable();
        _leftMouseHold.Disable();
        _leftMouseRelease.Disable();
        _cameraMovement.Disable();
        _mouseZoom.Disable();
        _buildModeKey.Disable();
        _buildRotationKey.Disable();
        _demolishKey.Disable();
    }

    public struct PlayerInputActions
    {
        private readonly InputSystem _wrapper;

        public PlayerInputActions(InputSystem wrapper)
        {
            _wrapper = wrapper;
        }

        public InputAction MousePosition => _wrapper._mousePosition;
        public InputAction LeftMouseClick => _wrapper._leftMouseClick;
        public InputAction RightMouseClick => _wrapper._rightMouseClick;
        public InputAction LeftMouseHold => _wrapper._leftMouseHold;
        public InputAction LeftMouseRelease => _wrapper._leftMouseRelease;
        public InputAction CameraMovement => _wrapper._cameraMovement;
        public InputAction MouseZoom => _wrapper._mouseZoom;
        public InputAction BuildModeKey => _wrapper._buildModeKey;
        public InputAction BuildRotationKey => _wrapper._buildRotationKey;
        public InputAction DemolishKey => _wrapper._demolishKey;
    }
}
