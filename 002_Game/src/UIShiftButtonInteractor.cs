using CommandService;
using Game.WorkShift;
using UIService;
using UniRx;

namespace Game
{
    /// <summary>
    /// Shows the HUD's work-shifts button, which the tutorial finds as "workshifts_button", and
    /// opens or closes the schedule window with it.
    /// </summary>
    public class UIShiftButtonInteractor : InteractorService.Interactor
    {
        private readonly IUIService _uiService;
        private readonly ICommandStorage _commandStorage;

        private UIWorkShiftWindowInteractor _workShiftWindowInteractor;

        public UIShiftButtonInteractor(IUIService uiService, ICommandStorage commandStorage)
        {
            _uiService = uiService;
            _commandStorage = commandStorage;
        }

        /// <summary>
        /// The HUD window must be shown first, since the button goes into its workers container.
        /// </summary>
        public override void Init()
        {
            base.Init();

            var hud = _uiService.Get<UIGameHudWindow>();
            var window = _uiService.Show<UIWorkShiftButtonWindow>(hud.WorkersButtonContainer);
            window.Click.Subscribe(_ => OnButtonClick()).AddTo(CompositeDisposable);

            _commandStorage.Get<GetUiElementProviderCommand>()
                .RegisterRectProvider(UIProviderKeys.WorkShiftsButton, window.ButtonRect)
                .AddTo(CompositeDisposable);
        }

        /// <summary>
        /// A second click closes the window; the field is cleared whenever the window closes.
        /// </summary>
        private void OnButtonClick()
        {
            if (_workShiftWindowInteractor != null)
            {
                RemoveInteractor<UIWorkShiftWindowInteractor>();
                return;
            }

            _workShiftWindowInteractor = AddClosableInteractor<UIWorkShiftWindowInteractor>(
                () => _workShiftWindowInteractor = null);
        }

        public override void Dispose()
        {
            base.Dispose();
            _uiService.Hide<UIWorkShiftButtonWindow>();
        }
    }
}
