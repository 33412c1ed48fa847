/*
 * Builds the build tab's category buttons and keeps GameplayEntity's build-mode stats in step with
 * them. Init creates one button per BuildCategories entry, each click calling SelectCategory with
 * that entry's index. It starts with no category and registers rect providers for each button and
 * for the container. A StatInteractor on the category index then re-highlights the buttons and
 * turns build mode on for an index of 0 or more, off for a negative one. Dispose despawns the
 * buttons and clears the shared category selection.
 */
using System.Collections.Generic;
using LocalizationService;
using UIService;
using UniRx;
using UnityEngine;

namespace Game
{
    public class UIBuildTabMenuInteractor : InteractorService.Interactor
    {
        private readonly UICategoryButton.Factory _categoryFactory;
        private readonly EntityService.EntityStorage _entityStorage;
        private readonly IUIService _uiService;
        private readonly ILocalization _localization;
        private readonly CommandService.ICommandStorage _commandStorage;
        private readonly List<UICategoryButtonProtocol> _categoryProtocols;
        private IBuildingCategorySelectionEntity _categorySelectionEntity;

        public UIBuildTabMenuInteractor(
            UICategoryButton.Factory categoryFactory,
            EntityService.EntityStorage entityStorage,
            IUIService uiService,
            ILocalization localization,
            CommandService.ICommandStorage commandStorage)
        {
            _categoryFactory = categoryFactory;
            _entityStorage = entityStorage;
            _uiService = uiService;
            _localization = localization;
            _commandStorage = commandStorage;
            _categoryProtocols = new List<UICategoryButtonProtocol>();
        }

        public override void Init()
        {
            base.Init();

            var gameEntity = _entityStorage.GetSingleByType<GameplayEntity>();

            _categorySelectionEntity = _entityStorage.GetSingleByType<IBuildingCategorySelectionEntity>();

            var hudWindow = _uiService.Get<UIGameHudWindow>();
            var tabMenu = _uiService.Show<UIBuildTabMenuWindow>(hudWindow.TabCategoryContainer);

            var getUIElementProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();

            for (var index = 0; index < gameEntity.BuildCategories.Count; index++)
            {
                var categoryId = gameEntity.BuildCategories[index];
                var categoryName = _localization.Get(categoryId);

                // The lock test runs on the localized name rather than the id: a name containing
                // any of the three fixed words gives a locked button.
                var isLocked = (categoryName.Contains("Хранение")|| categoryName.Contains("Поставки") || categoryName.Contains("Обслуживание"));

                var categoryProtocol = new UICategoryButtonProtocol
                {
                    CategoryId = categoryId,
                    CategoryName = categoryName,
                    Parent = tabMenu.CategoryContainer,
                    SelectedCommand = new ReactiveCommand<bool>(),
                    ClickCommand = new ReactiveCommand<string>(),
                    DespawnCommand = new ReactiveCommand(),
                    CompositeDisposable = new CompositeDisposable(),
                    IsLocked = isLocked
                };

                // Copied per pass so each click lambda captures its own index instead of the
                // shared loop variable.
                var innerIndex = index;
                categoryProtocol.ClickCommand
                    .Subscribe(_ => { SelectCategory(innerIndex, categoryProtocol.CategoryId); })
                    .AddTo(categoryProtocol.CompositeDisposable);

                var categoryView = _categoryFactory.Create(categoryProtocol);

                var key = UIProviderKeys.ToCategoryButtonProviderKey(categoryId);

                getUIElementProviderCommand.RegisterRectProvider(key, categoryView.GetComponent<RectTransform>())
                    .AddTo(categoryProtocol.CompositeDisposable);

                _categoryProtocols.Add(categoryProtocol);
            }

            // Starts with no category: index -1 and an empty id; the cache is left untouched.
            SelectCategory(-1, string.Empty);

            getUIElementProviderCommand.RegisterRectProvider(
                    UIProviderKeys.BuildingCategoryZoneKey,
                    tabMenu.CategoryContainer as RectTransform)
                .AddTo(CompositeDisposable);

            var buildModeCategory = gameEntity.Stats.Get<int>(GameplayEntity.BuildModeCategoryIndex);

            // The selection highlight is updated before build mode is switched on or off by the
            // sign of the index.
            AddInteractor<EntityService.StatInteractor>()
                .Init(buildModeCategory, (stat, data) =>
                {
                    UpdateCategoryViewSelection();

                    if (stat.Value < 0)
                    {
                        gameEntity.TrySetBuildModeOffCommand.Execute();
                    }
                    else
                    {
                        gameEntity.TrySetBuildModeCommand.Execute();
                    }
                });
        }

        /// <summary>
        /// Writes the index, the id and the shared selection. The cache is written only for an
        /// index of 0 or more, so it keeps the last real category. For example, selecting 2 and
        /// then -1 leaves index -1, cache 2 and an empty id.
        /// </summary>
        private void SelectCategory(int index, string categoryId)
        {
            var gameEntity = _entityStorage.GetSingleByType<GameplayEntity>();
            gameEntity.Stats.Set(GameplayEntity.BuildModeCategoryIndex, index);
            if (index >= 0)
            {
                gameEntity.Stats.Set(GameplayEntity.BuildModeCategoryIndexCache, index);
            }

            gameEntity.Stats.Set(GameplayEntity.BuildModeCategoryId, categoryId);

            _categorySelectionEntity.CurrentCategory = categoryId;
        }

        /// <summary>
        /// Only the button at the current index gets true; with -1, every button gets false.
        /// </summary>
        private void UpdateCategoryViewSelection()
        {
            var gameEntity = _entityStorage.GetSingleByType<GameplayEntity>();
            var currentCategory = gameEntity.Stats.Get<int>(GameplayEntity.BuildModeCategoryIndex).Value;

            for (var index = 0; index < _categoryProtocols.Count; index++)
            {
                _categoryProtocols[index].SelectedCommand.Execute(index == currentCategory);
            }
        }

        public override void Dispose()
        {
            _uiService.Hide<UIBuildTabMenuWindow>();

            foreach (var item in _categoryProtocols)
            {
                item.DespawnCommand.Execute();
            }

            _categoryProtocols.Clear();

            // An empty string tells subscribers that no category is selected once the tab is gone.
            _categorySelectionEntity.CurrentCategory = string.Empty;

            base.Dispose();
        }
    }
}
