/*
 * Shows the resource tab window and binds each of its items to session data. An item's caption
 * comes from localization and its icon from the sprite manager, both keyed by the item's
 * ResourceId. The item's count label follows that resource's count property. The subscriptions go
 * into CompositeDisposable, so base.Dispose ends them, and after that Dispose hides the window.
 */
using EntityService;
using InteractorService;
using LocalizationService;
using Services;
using TMPro;
using UIService;
using UniRx;

namespace Game
{
    /// <summary>
    /// Контроллер таба ресурсов на экране апгрейдов 
    /// </summary>
    public class UIResourceTabInteractor : Interactor
    {
        private readonly EntityStorage _entityStorage;
        private readonly ISpriteAssetManager _spriteManager;
        private readonly ILocalization _localization;
        private readonly IUIService _uiService;

        public UIResourceTabInteractor(EntityStorage entityStorage,
            ISpriteAssetManager spriteManager,
            ILocalization localization,
            IUIService uiService
        )
        {
            _entityStorage = entityStorage;
            _spriteManager = spriteManager;
            _localization = localization;
            _uiService = uiService;
        }

        public override void Init()
        {
            base.Init();

            var sessionDataContainer = _entityStorage.GetSingleByType<SessionDataContainer>();
            var tabWindow = _uiService.Show<UIResourceTabWindow>();
            // The items come from the window's serialized list, so the set of resources shown is
            // fixed by the window object, not by the session data.
            foreach (var resourceTabItem in tabWindow.ResourceTabItems)
            {
                var resourceCountProp = sessionDataContainer.GetOrCreateResourceProperty(resourceTabItem.ResourceId);
                resourceTabItem.CaptionLabel.text = _localization.Get(LocalizationKeys.ToProductionResourceName(resourceTabItem.ResourceId));
                resourceTabItem.ResourceIconImage.sprite = _spriteManager.GetSprite(resourceTabItem.ResourceId);
                // Each emitted count is written with an x prefix, so a count of 5 shows as "x5".
                resourceCountProp
                    .Subscribe(resourceCount =>
                    {
                        resourceTabItem.CountLabel.text = $"x{resourceCount}";
                    })
                    .AddTo(CompositeDisposable);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Hidden after base.Dispose has ended the count subscriptions, so no label updates
            // reach a hidden window.
            _uiService.Hide<UIResourceTabWindow>();
        }
    }
}
