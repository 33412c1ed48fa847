/*
 * Handles a broken structure. Enter marks the structure Repairing, sets its emergency module
 * broken, creates an urgent-work button interactor for this single structure with the repair
 * sprite, and plays an alert sound. Update only polls the emergency module's remaining time and
 * switches the controller back to Active once it is spent. Exit sets the module unbroken and
 * disposes the interactor. AssignStructure has to run before Enter, because Enter reads the fields
 * it sets.
 */
using System.Collections.Generic;
using Game.Structures.UI;
using Game.UserData;
using Services;
using UnityEngine;
using Zenject;

namespace Game.ModularStructureStates
{
    public class RepairState : IModularStructureState
    {
        private readonly IInstantiator _instantiator;
        private readonly ISpriteAssetManager _spriteAssetManager;
        private readonly SettingsData _settingsData;
        
        private UIUrgentWorkButtonInteractor _interactor;

        private StructureEntity _structure;
        private EmergencyModule _emergencyModule;
        private StatesModule _statesModule;

        public RepairState(IInstantiator instantiator, ISpriteAssetManager spriteAssetManager, SettingsData settingsData)
        {
            _instantiator = instantiator;
            _spriteAssetManager = spriteAssetManager;
            _settingsData = settingsData;
        }

        public void AssignStructure(ModularStructure structure)
        {
            _emergencyModule = structure.Modules[StructureModuleType.Emergency] as EmergencyModule;
            _statesModule = structure.Modules[StructureModuleType.Controller] as StatesModule;
            _structure = structure;
        }
        
        public void Update(float deltaTime)
        {
            // This state never changes TimeLeft; it only watches it.
            if (_emergencyModule.TimeLeft <= 0f)
            {
                _statesModule.ChangeState(ModularStructureStateId.Active);
            }
        }

        public void Enter()
        {
            _structure.StructureState.SetValueAndForceNotify(ModularStructureStateId.Repairing);
            
            Debug.Log("Entering repair state");
            _emergencyModule.SetBroken();

            var structures = new HashSet<StructureEntity> { _structure };
            var repairSprite = _spriteAssetManager.GetSprite("structure_repair_state", false);
            // The interactor's constructor arguments are a one-element set holding this structure
            // and the repair sprite.
            _interactor = _instantiator.Instantiate<UIUrgentWorkButtonInteractor>(new object[] { structures, repairSprite });
            _interactor.SetAnimation(true);
            _interactor.Init();
            
            if (_structure.StructureView != null)
                _settingsData.PlaySFX(_structure.StructureView.AudioSource, "structure_work_alert");
        }

        public void Exit()
        {
            Debug.Log("Exiting repair state");
            _emergencyModule.SetUnbroken();
            // The null check covers an Exit that comes without a preceding Enter.
            _interactor?.Dispose();
        }

        public void Dispose()
        {
            
        }
    }
}
