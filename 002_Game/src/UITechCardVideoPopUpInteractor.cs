/*
 * Opens the video pop-up for one structure. It shows the window, passes it the clip stored under
 * the structure id plus "_video", and uses the localized building name as the header. The window's
 * CloseCommand leads to Dispose, which hides the window before the base class ends the
 * subscription.
 */
using System;
using InteractorService;
using LocalizationService;
using UIService;
using UniRx;

namespace Game
{
    /// <summary>
    /// Интерактор отвечает за попап с видео по клику на плей 
    /// </summary>
    public class UITechCardVideoPopUpInteractor : Interactor
    {
        private readonly IUIService _uiService;
        private readonly ILocalization _localization;
        private readonly EntityService.EntityStorage _entityStorage;
        private readonly string _structureId;

        public UITechCardVideoPopUpInteractor(IUIService uiService, ILocalization localization, EntityService.EntityStorage entityStorage, string structureId)
        {
            _uiService = uiService;
            _localization = localization;
            _entityStorage = entityStorage;
            _structureId = structureId;
        }

        public override void Init()
        {
            base.Init();
            var window = _uiService.Show<UITechCardVideoPopWindow>();
            var gameResourcesStorageEntity = _entityStorage.GetSingleByType<GameResourcesStorageEntity>();
            // The window ignores a null clip, which leaves the player unchanged.
            window.SetVideoClip(gameResourcesStorageEntity.GetVideoClip(_structureId + "_video"));
            window.SetHeader(_localization.Get(LocalizationKeys.ToBuildingName(_structureId)));
            window.CloseCommand.Subscribe(unit =>
            {
                Dispose();
            })
            .AddTo(CompositeDisposable);
        }

        public override void Dispose()
        {
            // The window is hidden before base.Dispose. The window's Hide detaches its own
            // listeners.
            _uiService.Hide<UITechCardVideoPopWindow>();
            base.Dispose();
        }
    }
}
