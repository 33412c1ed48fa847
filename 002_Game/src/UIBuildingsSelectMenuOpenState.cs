/*
 * The state used while the build item menu is open. Enter blocks the building info menu with a
 * flag, starts a UIBuildTabItemsInteractor and binds the build-mode key to
 * TrySetBuildModeOffCommand; Exit undoes all three. _isInited turns a repeated Enter or Exit into
 * a no-op, so each flag token and interactor is added and removed in pairs.
 */
using System;
using Services;
using StateMachineService;

namespace Game
{
    public class UIBuildingsSelectMenuOpenState : State
    {
        private readonly InputSystem _inputSystem;
        private readonly IFlagsManager _flags;
        private GameplayEntity _gameplayEntity;
        private UnityEngine.InputSystem.InputAction _buildModeAction;
        private Guid _buildingInfoBlockerFlag;
        private bool _isInited;

        public UIBuildingsSelectMenuOpenState(InputSystem inputSystem, IFlagsManager flags, EntityService.EntityStorage entityStorage)
        {
            _inputSystem = inputSystem;
            _flags = flags;
            // Resolved in the constructor, so GameplayEntity must already be in the storage when
            // this state is built.
            _gameplayEntity = entityStorage.GetSingleByType<GameplayEntity>();
        }

        public override void Enter(params object[] args)
        {
            if (_isInited) return;

            _buildingInfoBlockerFlag = _flags.AddFlag<BuildingUIInfoMenuBlockerFlag>();

            // The interactor is initialized right after it is added; Exit removes it.
            AddInteractor<UIBuildTabItemsInteractor>().Init();

            _buildModeAction = _inputSystem.PlayerInput.BuildModeKey;
            _buildModeAction.Enable();
            _buildModeAction.performed += OnBuildModeTap;

            _isInited = true;
        }

        public override void Exit()
        {
            if (!_isInited) return;

            _buildModeAction.performed -= OnBuildModeTap;

            RemoveInteractor<UIBuildTabItemsInteractor>();

            // Removes the flag by the token saved in Enter, so only this state's blocker is
            // lifted.
            _flags.RemoveFlag<BuildingUIInfoMenuBlockerFlag>(_buildingInfoBlockerFlag);
            
            _isInited = false;
        }
        
        private void OnBuildModeTap(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            _gameplayEntity.TrySetBuildModeOffCommand.Execute();
        }
    }
}
