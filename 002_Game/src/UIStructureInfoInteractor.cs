/*
 * Opens the structure info window for one modular structure. Its title, description and large icon
 * come from keys built from the structure's ModelId. A click on the window's close button reaches
 * Dispose through CloseClickCommand. Dispose hides the window and then lets the base class end the
 * subscription.
 */
using InteractorService;
using LocalizationService;
using Services;
using UIService;
using UniRx;

namespace Game
{
    public class UIStructureInfoInteractor: Interactor
    {
        private readonly IUIService _uiService;
        private readonly ILocalization _localization;
        private readonly ISpriteAssetManager _spriteManager;
        private readonly ModularStructure _modularStructure;

        public UIStructureInfoInteractor(IUIService uiService,
            ILocalization localization,
            ISpriteAssetManager spriteManager,
            ModularStructure modularStructure)
        {
            _uiService = uiService;
            _localization = localization;
            _spriteManager = spriteManager;
            _modularStructure = modularStructure;
        }

        public override void Init()
        {
            base.Init();

            var modelId = _modularStructure.ModelId;
            var window = _uiService.Show<UIStructureInfoWindow>();
            window.SetTitle(_localization.Get(LocalizationKeys.ToBuildingName(modelId)));
            window.SetDescription(_localization.Get(LocalizationKeys.ToBuildingDescription(modelId)));
            window.SetIconSprite(_spriteManager.GetSprite(SpriteKeys.ToBuildingBigIconName(modelId)));
            // The subscription sits in CompositeDisposable, so the base.Dispose call inside this
            // handler's Dispose also ends it.
            window.CloseClickCommand.Subscribe(unit => Dispose())
                .AddTo(CompositeDisposable);

        }

        public override void Dispose()
        {
            // The window is hidden before base.Dispose. The window's Hide removes its own button
            // listener.
            _uiService.Hide<UIStructureInfoWindow>();
            base.Dispose();
        }
    }
}
