/*
 * Loading state that reads saved SFX, music and mouse levels from PlayerPrefs, initialises
 * SettingsData with them plus the UI root getter and entity storage, then fires the "main_trigger"
 * state-machine trigger.
 */
using Game.UserData;
using Services;
using UnityEngine;
using ModelService;
using EntityService;
using CommandService;
using UIService;

namespace Game
{
    public class LoadState : StateMachineService.State
    {
        private readonly SettingsData _settingsData;
        private readonly EntityStorage _entityStorage;
        private readonly IUIService _uiService;

        public LoadState(SettingsData settingsData, EntityStorage entityStorage, IUIService uiService) {
            _settingsData = settingsData;
            _entityStorage = entityStorage;
            _uiService = uiService;
        }

        public override void Enter(params object[] args) {
            // The defaults 1, 1 and 0.5 apply when a key has never been saved.
            var settingsModel = new SettingsModel() {
                SFXLevel = PlayerPrefs.GetFloat("sfx_level", 1),
                MusicLevel = PlayerPrefs.GetFloat("music_level", 1),
                MouseLevel = PlayerPrefs.GetFloat("mouse_level", 0.5f),
            };
            
            _settingsData.Init(settingsModel, _uiService.GetUIRoot, _entityStorage);
            
            // Fired only after SettingsData is initialised, so whatever the trigger leads to sees
            // the loaded settings.
            SMTriggerBroker.TriggerFire(new StateMachineService.SMTrigger("main_trigger"));
        }

        public override void Exit() {
            
        }
    }
}
