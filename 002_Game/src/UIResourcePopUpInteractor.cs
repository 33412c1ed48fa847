/*
 * Shows the pop-up for one hovered resource id. Init opens the shared UIResourcePopUpWindow and
 * fills its title and description from localization keys built from that id. Dispose hides the
 * window by type before the base disposal.
 */
using InteractorService;
using LocalizationService;
using UIService;

namespace Game
{
    /// <summary>
    /// Shows the pop-up of a hovered resource with its localized name and description; disposing
    /// hides it.
    /// </summary>
    public class UIResourcePopUpInteractor : Interactor
    {
        private readonly IUIService _uiService;
        private readonly ILocalization _localization;
        private readonly string _resourceId;

        public UIResourcePopUpInteractor(IUIService uiService, ILocalization localization, string resourceId)
        {
            _uiService = uiService;
            _localization = localization;
            _resourceId = resourceId;
        }

        public override void Init()
        {
            base.Init();

            var window = _uiService.Show<UIResourcePopUpWindow>();
            // The name and the description come from two different keys, both derived from the
            // same resource id.
            window.SetText(_localization.Get(LocalizationKeys.ToProductionResourceName(_resourceId)));
            window.SetDescriptionText(_localization.Get(LocalizationKeys.ToProductionResourceDescription(_resourceId)));
        }

        public override void Dispose()
        {
            _uiService.Hide<UIResourcePopUpWindow>();
            base.Dispose();
        }
    }
}
