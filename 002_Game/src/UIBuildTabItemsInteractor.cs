/*
 * Builds the build menu's item cells for whichever category the build-mode stat selects. Init
 * makes one protocol per buildable structure ahead of time, holding its commands, cost, icon and
 * localized name. A StatInteractor then passes each new category index to OnCategoryChange. That
 * method despawns the shown cells and, for a non-negative index, spawns the cells of that
 * category, wiring click, hover and rect-provider registration into each protocol's disposable.
 * Dispose hides the windows, then despawns and disposes every protocol.
 */
using System.Collections.Generic;
using LocalizationService;
using ModelService;
using Services;
using UIService;
using UniRx;
using UnityEngine;

namespace Game
{
    using CommandService;

    public class UIBuildTabItemsInteractor : InteractorService.Interactor
    {
        private readonly UIBuildingCellView.Factory _cellsFactory;
        private readonly EntityService.EntityStorage _entityStorage;
        private readonly IModelStorage _modelStorage;
        private readonly ILocalization _localization;
        private readonly ISpriteAssetManager _spriteManager;
        private readonly IUIService _uiService;
        private readonly ICommandStorage _commandStorage;
        /// <summary>
        /// Filled once in Init with every buildable structure and kept until Dispose.
        /// </summary>
        private readonly List<UIBuildingCellViewProtocol> _allCellProtocols;
        /// <summary>
        /// The subset spawned for the current category; ClearCells empties it.
        /// </summary>
        private readonly List<UIBuildingCellViewProtocol> _activeCellProtocols;
        private IConstructionSelectionEntity _selectionEntity;
        private GetUiElementProviderCommand _registerUiElementsCommand;

        public UIBuildTabItemsInteractor(
            UIBuildingCellView.Factory cellsFactory,
            EntityService.EntityStorage entityStorage,
            IModelStorage modelStorage,
            ILocalization localization,
            ISpriteAssetManager spriteManager,
            IUIService uiService,
            ICommandStorage commandStorage)
        {
            _cellsFactory = cellsFactory;
            _entityStorage = entityStorage;
            _modelStorage = modelStorage;
            _localization = localization;
            _spriteManager = spriteManager;
            _uiService = uiService;
            _commandStorage = commandStorage;
            _allCellProtocols = new List<UIBuildingCellViewProtocol>();
            _activeCellProtocols = new List<UIBuildingCellViewProtocol>();
        }

        public override void Init()
        {
            base.Init();

            // The buildable list is read once here, so each protocol below is made only at Init.
            var buildableStructures = _commandStorage.Get<FormBuildableStructuresListCommand>().Execute();

            var hudWindow = _uiService.Get<UIGameHudWindow>();
            // The items window is parented to the HUD window's item container.
            var buildMenu = _uiService.Show<UIBuildTabItemsWindow>(hudWindow.TabCategoryItemContainer);
            var cellsContainer = buildMenu.CellsContainer;

            _registerUiElementsCommand = _commandStorage.Get<GetUiElementProviderCommand>();

            foreach (var constructionInfo in buildableStructures)
            {
                var modelId = constructionInfo.ModelId;

                // Each protocol owns fresh commands and its own CompositeDisposable, so cells
                // never share subscriptions.
                var cellProtocol = new UIBuildingCellViewProtocol
                {
                    CategoryId = constructionInfo.CategoryId,
                    ModelId = constructionInfo.ModelId,
                    Parent = cellsContainer,
                    Cost = _modelStorage.GetItem<StructureModel>(constructionInfo.ModelId).ConstructionCost,
                    CompositeDisposable = new CompositeDisposable(),
                    OnClickCommand = new ReactiveCommand<string>(),
                    DespawnCommand = new ReactiveCommand(),
                    OnMouseHoverCommandStart = new ReactiveCommand(),
                    OnMouseHoverCommandEnd = new ReactiveCommand(),
                    Icon = _spriteManager.GetSprite(SpriteKeys.ToBuildingBigIconName(modelId)),
                    BuildingName = _localization.Get(LocalizationKeys.ToBuildingName(modelId))
                };

                _allCellProtocols.Add(cellProtocol);
            }

            _selectionEntity = _entityStorage.GetSingleByType<IConstructionSelectionEntity>();

            var gameEntity = _entityStorage.GetSingleByType<GameplayEntity>();

            // -1 means no category; a value of 0 or more indexes GameplayEntity.BuildCategories.
            var categoryIndexStat = gameEntity.Stats.Get<int>(GameplayEntity.BuildModeCategoryIndex);

            AddInteractor<EntityService.StatInteractor>()
                .Init(categoryIndexStat, (stat, data) => { OnCategoryChange(stat.Value); }, true);

            // Clears the selected structure and sets the index to -1, which reaches
            // OnCategoryChange through the stat handler and empties the list.
            buildMenu.ButtonsProvider.Subscribe("close", () =>
            {
                _selectionEntity.SelectedStructureIdProperty.Value = string.Empty;
                categoryIndexStat.Set(-1);
            });
        }

        /// <summary>
        /// Always despawns first, so switching categories or passing -1 leaves only the new
        /// category's cells. The index goes straight into BuildCategories, so it must be below its
        /// Count. For example, with categories [a, b, c] and index 1, only protocols whose
        /// CategoryId is b spawn.
        /// </summary>
        private void OnCategoryChange(int categoryIndex)
        {
            ClearCells();

            if (categoryIndex < 0)
                return;

            var gameEntity = _entityStorage.GetSingleByType<GameplayEntity>();

            var currentCategory = gameEntity.BuildCategories[categoryIndex];

            var hudWindow = _uiService.Get<UIGameHudWindow>();

            foreach (var protocol in _allCellProtocols)
            {
                if (protocol.CategoryId != currentCategory)
                    continue;

                // Subscriptions go into the protocol's own disposable, which the cell clears when
                // it is despawned, so coming back to a category adds no more.
                protocol.OnClickCommand
                    .Subscribe(modelId =>
                    {
                        // The category is reset to -1 before the model id is set, so the list
                        // closes and then the structure becomes the selection.
                        var categoryIndexStat = gameEntity.Stats.Get<int>(GameplayEntity.BuildModeCategoryIndex);
                        categoryIndexStat.Set(-1);
                        _selectionEntity.SelectedStructureIdProperty.Value = modelId;
                    })
                    .AddTo(protocol.CompositeDisposable);

                protocol.OnMouseHoverCommandStart
                    .Subscribe(_ =>
                    {
                        // The pop-up is filled anew on each hover start, parented to the HUD
                        // window.
                        var popUp = _uiService.Show<UIBuildTabPopUp>(hudWindow.transform);
                        popUp.SetSprite(_spriteManager.GetSprite(SpriteKeys.ToBuildingBigIconName(protocol.ModelId)));
                        popUp.SetTitle(protocol.BuildingName);
                        popUp.SetDescription(_localization.Get(LocalizationKeys.ToBuildingShortDescription(protocol.ModelId)));

                        var structureModel = _modelStorage.GetItem<StructureModel>(protocol.ModelId);

                        popUp.SetProperty(
                            _localization.Get("structure_building_time_caption"),
                            _spriteManager.GetSprite("construction_time_icon"),
                            $"{structureModel.ConstructionTime} сек");

                        // The energy row appears only for positive consumption.
                        if (structureModel.EnergyConsumption > 0)
                            popUp.SetProperty(
                                _localization.Get("structure_energy_consumption_caption"),
                                _spriteManager.GetSprite("energy_ico"),
                                $"{structureModel.EnergyConsumption} кв");

                        // Port icons appear only for transporting structures that are not
                        // conveyors or pipes. InOut ports are skipped, and a port whose filter
                        // mask is null or empty adds nothing.
                        if (_modelStorage.HasKey<TransportingStructureModel>(protocol.ModelId))
                        {
                            var transportationModel =
                                _modelStorage.GetItem<TransportingStructureModel>(protocol.ModelId);

                            if (!transportationModel.IsConveyorOrPipe())
                            {
                                foreach (var transportationPortModel in transportationModel.PortsList)
                                {
                                    if (transportationPortModel.ConnectionType == PortConnectionType.InOut)
                                    {
                                        continue;
                                    }

                                    var masks = transportationPortModel.ResourcesFilter.GetResourcesMask();

                                    if (masks != null && masks.Length > 0)
                                    {
                                        // The first mask entry is used directly as the sprite key,
                                        // so only one resource per port is shown.
                                        var resourceSprite = _spriteManager
                                            .GetSprite(transportationPortModel.ResourcesFilter.GetResourcesMask()[0]);

                                        switch (transportationPortModel.ConnectionType)
                                        {
                                            case PortConnectionType.In:
                                                popUp.SetInPortResource(resourceSprite);
                                                break;
                                            case PortConnectionType.Out:
                                                popUp.SetOutPortResource(resourceSprite);
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        popUp.RecalculateSize();
                        popUp.SetCost(protocol.Cost);
                        // Positioning comes last, after the content is set, anchored to the cell's
                        // transform.
                        popUp.UpdatePosition(protocol.Transform);
                    })
                    .AddTo(protocol.CompositeDisposable);
                
                protocol.OnMouseHoverCommandEnd
                    .Subscribe(_ =>
                    {
                        _uiService.Hide<UIBuildTabPopUp>();
                    })
                    .AddTo(protocol.CompositeDisposable);

                // The cell is created after its subscriptions exist, and its rect registration is
                // added to the same disposable the cell clears on despawn.
                var cellView = _cellsFactory.Create(protocol);
                var key = UIProviderKeys.ToBuildingConstructButtonProviderKey(protocol.ModelId);
                _registerUiElementsCommand.RegisterRectProvider(key, cellView.GetComponent<RectTransform>())
                    .AddTo(protocol.CompositeDisposable);
                _activeCellProtocols.Add(protocol);
            }
        }

        /// <summary>
        /// Each cell despawns itself through its command; clearing the list then lets the next
        /// category start empty.
        /// </summary>
        private void ClearCells()
        {
            foreach (var item in _activeCellProtocols)
            {
                item.DespawnCommand.Execute();
            }

            _activeCellProtocols.Clear();
        }

        /// <summary>
        /// The cells are despawned before the protocols are disposed, so their despawn commands
        /// still work; base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            _uiService.Hide<UIBuildTabItemsWindow>();
            _uiService.Hide<UIBuildTabPopUp>();

            ClearCells();

            foreach (var protocol in _allCellProtocols)
                protocol.Dispose();

            _allCellProtocols.Clear();
            _activeCellProtocols.Clear();

            base.Dispose();
        }
    }
}
