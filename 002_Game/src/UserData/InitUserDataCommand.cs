/*
 * Sets up per-user data when the command runs. It creates a session data container with default
 * values, and it restores the sfx, music and mouse levels from PlayerPrefs into the shared
 * SettingsData. Finally it registers the container in the entity storage, where quests and rewards
 * later look it up.
 */
using CommandService;
using EntityService;
using UIService;
using UnityEngine;
using Zenject;

namespace Game.UserData
{
    public class InitUserDataCommand : Command
    {
        public override string Id => "InitUserDataCommand";

        private readonly EntityStorage _entityStorage;

        private readonly IInstantiator _instantiator;
        private readonly IUIService _uiService;
        private readonly SettingsData _settingsData;


        public InitUserDataCommand(
            IInstantiator instantiator,
            ICommandStorage commandStorage,
            IUIService uiService,
            SettingsData settingsData,
            EntityStorage entityStorage)
        {
            _instantiator = instantiator;
            _uiService = uiService;
            _settingsData = settingsData;
            _entityStorage = entityStorage;
        }

        protected override void DoSync()
        {
            var sessionDataContainer = _instantiator.Instantiate<SessionDataContainer>();
            sessionDataContainer.SetDefaultValues();

            // Missing keys default to full volume, 1, and mouse level 0.5, as in LoadState.
            var settingsModel = new SettingsModel()
            {
                SFXLevel = PlayerPrefs.GetFloat("sfx_level", 1f),
                MusicLevel = PlayerPrefs.GetFloat("music_level", 1f),
                MouseLevel = PlayerPrefs.GetFloat("mouse_level", 0.5f)
            };
            // Init pushes each level through its subscribers straight away, so the music volume is
            // set and all three PlayerPrefs keys are written back before the session container is
            // registered.
            _settingsData.Init(settingsModel, _uiService.GetUIRoot, _entityStorage);

            _entityStorage.RegisterEntity(sessionDataContainer);
        }
    }
}
