/*
 * Shows the settings window, fills its sliders from SettingsData and writes each later slider
 * change back to the matching reactive value. The close button ends the interactor, and ending it
 * hides the window.
 */
using InteractorService;
using UIService;
using UniRx;
using Game.UserData;

namespace Game
{

    public class UIMainMenuSettingsInteractor : Interactor
    {
        private readonly SettingsData _settingsData;
        private readonly IUIService _uiService;


        public UIMainMenuSettingsInteractor(SettingsData settingsData, IUIService uiService)
        {
            _settingsData = settingsData;
            _uiService = uiService;
        }
        

        public override void Init()
        {
            base.Init();
            
            var settings = _uiService.Show<UIMainMenuSettingsWindow>();


            // These calls come before the value subscriptions below, so any change event raised by
            // setting the sliders reaches no subscriber and writes nothing back.
            settings.SetMusicLevel(_settingsData.MusicLevel.Value);
            settings.SetSFXLevel(_settingsData.SFXLevel.Value);
            settings.SetMouseLevel(_settingsData.MouseLevel.Value);
            
            settings.ButtonsProvider.Subscribe("close", Dispose);
            
            settings.MusicValueChanged.Subscribe(f =>
            {
                // A forced notify pushes the value to listeners even when it equals the stored
                // one.
                _settingsData.MusicLevel.SetValueAndForceNotify(f);
            }).AddTo(CompositeDisposable);
            

            settings.SFXValueChanged.Subscribe(f =>
            {
                _settingsData.SFXLevel.SetValueAndForceNotify(f);
            }).AddTo(CompositeDisposable);
            
            
            settings.MouseValueChanged.Subscribe(f =>
            {
                _settingsData.MouseLevel.SetValueAndForceNotify(f);
            }).AddTo(CompositeDisposable);

        }


        public override void Dispose()
        {
            _uiService.Hide<UIMainMenuSettingsWindow>();
            base.Dispose();
        }
    }

}
