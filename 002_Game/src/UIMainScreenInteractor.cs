/*
 * Shows the main screen window and relays its Play click as NewGameCommand for the owning state.
 * Each Settings click adds and initialises a closable settings interactor. Dispose hides the
 * window after the base cleanup.
 */
using System;
using InteractorService;
using Services;
using UIService;
using UniRx;

namespace Game
{

    public class UIMainScreenInteractor : Interactor
    {
        private readonly IUIService _uiService;
        
        
        /// <summary>
        /// Fires with no payload on every Play click; the subscriber decides what a new game means.
        /// </summary>
        public readonly ReactiveCommand NewGameCommand = new ReactiveCommand();


        public UIMainScreenInteractor(IUIService uiService)
        {
            _uiService = uiService;
        }
        

        public override void Init()
        {
            base.Init();
            
            var window = _uiService.Show<UIMainScreenWindow>();
            window.PlayClick
                .Subscribe(unit =>
                {
                    NewGameCommand.Execute();
                })
                .AddTo(CompositeDisposable);
            
            window.SettingsClick
                .Subscribe(unit =>
                {
                    var settings = AddClosableInteractor<UIMainMenuSettingsInteractor>();
                    settings.Init();
                })
                .AddTo(CompositeDisposable);
        }


        public override void Dispose()
        {
            base.Dispose();
            _uiService.Hide<UIMainScreenWindow>();
        }
    }

}
