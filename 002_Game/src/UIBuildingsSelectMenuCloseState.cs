/*
 * The state used while the build item menu is closed: Enter binds the build-mode key to
 * TrySetBuildModeCommand and Exit unbinds it. _isInited makes a repeated Enter or Exit do nothing,
 * so the handler is attached at most once. Exit detaches the handler but leaves the action
 * enabled.
 */
using StateMachineService;

namespace Game
{
    public class UIBuildingsSelectMenuCloseState : State
    {
        private readonly EntityService.EntityStorage _entityStorage;
        private readonly InputSystem _inputSystem;
        private bool _isInited;
        UnityEngine.InputSystem.InputAction _buildModeAction;
        GameplayEntity _gameplayEntity;

        public UIBuildingsSelectMenuCloseState(
            EntityService.EntityStorage entityStorage,
            InputSystem inputSystem)
        {
            _entityStorage = entityStorage;
            _inputSystem = inputSystem;
        }

        public override void Enter(params object[] args)
        {
            if (_isInited) return;

            // The entity is looked up on each fresh Enter rather than in the constructor.
            _gameplayEntity = _entityStorage.GetSingleByType<GameplayEntity>();

            _buildModeAction = _inputSystem.PlayerInput.BuildModeKey;
            _buildModeAction.Enable();
            _buildModeAction.performed += OnBuildModeTap;

            _isInited = true;
        }

        public override void Exit()
        {
            if (!_isInited) return;

            _buildModeAction.performed -= OnBuildModeTap;

            _isInited = false;
        }
        
        private void OnBuildModeTap(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            _gameplayEntity.TrySetBuildModeCommand.Execute();
        }
    }
}
