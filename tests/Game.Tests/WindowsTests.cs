using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommandService;
using EntityService;
using Game.UI;
using GoogleSheetService;
using LocalizationService;
using ModelService;
using Services;
using TMPro;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// The tech card, demolish and resource pop-up windows, run through the game's own interactors on a container with
    /// the bindings they need (the whole start comes with issue 9).
    /// </summary>
    public class WindowsTests
    {
        private readonly DiContainer _container;
        private readonly IUIService _uiService;

        public WindowsTests()
        {
            EngineLoop.Reset();
            EngineLoop.Start();
            var uiService = new UIService.UIService(new GameObject("AssetProvider").AddComponent<AssetProvider>());
            Frames.Await(uiService.InitAsync());
            _uiService = uiService;

            _container = new DiContainer();
            // As AppInstaller binds them.
            _container.Bind<IModelStorage>().To<ModelStorage>().AsSingle();
            _container.Bind<ICommandStorage>().To<CommandStorage>().AsSingle();
            _container.Bind<IFlagsManager>().To<FlagsManager>().AsSingle();
            _container.Bind<EntityStorage>().AsSingle();
            _container.Bind<IUIService>().FromInstance(_uiService);
            _container.Bind<ISpriteAssetManager>().To<SpriteAssetManager>().AsSingle();
            GoogleSheetServiceInstaller.Install(_container);
            LocalizationInstaller.Install(_container);
            _container.Resolve<ILocalization>().SetLanguage(Language.English);

            var queue = _container.Instantiate<CommandQueue>();
            ModelsLoader.LoadModels(queue);
            var loaded = false;
            queue.AllCommandsDone += (_, _) => loaded = true;
            queue.StartExecute();
            Frames.Until(() => loaded);

            _container.Resolve<EntityStorage>().RegisterEntity(new GameResourcesStorageEntity());
            ((CommandStorage)_container.Resolve<ICommandStorage>()).Register(_container.Instantiate<GetUiElementProviderCommand>());
        }

        /// <summary>A burner with its production module, as ModularStructureBuilder gives it.</summary>
        private ModularStructure Burner()
        {
            var burner = new ModularStructure("burner") { ModelId = StructureKeys.LimestoneBurner };
            burner.Modules[StructureModuleType.Production] = _container.Instantiate<ProductionModuleBuilder>().Build(burner);
            return burner;
        }

        /// <summary>
        /// There are no prefab files: the buttons that a window's prefab would list in its ButtonsProvider are given here,
        /// as its inspector would.
        /// </summary>
        private static Dictionary<string, Button> GiveButtons(IButtonsProvider provider, params string[] ids)
        {
            var buttonsInfo = (Dictionary<string, ButtonInfo>)typeof(ButtonsProvider)
                .GetField("buttonsInfo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(provider);
            var buttons = new Dictionary<string, Button>();
            foreach (var id in ids.Prepend("close"))
            {
                var button = new GameObject(id).AddComponent<Button>();
                button.transform.SetParent(((ButtonsProvider)provider).transform, false);
                buttonsInfo[id] = new ButtonInfo { button = button, label = button.gameObject.AddComponent<TextMeshProUGUI>() };
                buttons[id] = button;
            }
            return buttons;
        }

        private static List<string> HoveredResources(IEnumerable<UIResourceItemCellView> cells)
        {
            var hovered = new List<string>();
            using (MessageBroker.Default.Receive<UIResourceHoverStartMessage>().Subscribe(message => hovered.Add(message.ResourceId)))
            {
                foreach (var cell in cells)
                    cell.OnPointerEnter(new PointerEventData(EventSystem.current));
            }
            return hovered.Where(id => id != null).ToList();
        }

        [Fact]
        public void TechCardShowsTheRecipeAndItsSliderSetsTheProcess()
        {
            var burner = Burner();
            var module = (ProductionModule)burner.Modules[StructureModuleType.Production];

            var window = _uiService.Get<UITechCardWindow>();
            var close = GiveButtons(window.ButtonsProvider)["close"];

            // What UIGameHudInteractor.Tick does for a clicked building that is not a storage or tank.
            _container.Instantiate<UITechCardInteractor>(new object[] { burner, burner.ModelId }).Init();

            Assert.True(window.gameObject.activeSelf);
            Assert.Contains(window.GetComponentsInChildren<TMP_Text>(), label => label.text == "Limestone burner");
            var outputCells = window.OutputResourceContainer.GetComponentsInChildren<UITechCardOutputResourceCellView>();
            var inputCells = window.GetComponentsInChildren<UITechCardInputResourceCellView>()
                .Where(cell => cell.transform.parent != window.transform);
            Assert.Equal(new[] { "crushed_limestone" }, HoveredResources(inputCells.Select(cell => cell.GetComponentInChildren<UIResourceItemCellView>())));
            Assert.Equal(new[] { "quicklime" }, HoveredResources(outputCells.Select(cell => cell.GetComponentInChildren<UIResourceItemCellView>())));
            Assert.Contains(inputCells.Single().GetComponentsInChildren<TMP_Text>(), label => label.text == "x2");

            var sliders = window.ParametersZone.GetComponentsInChildren<UITechCardSettingParamCellView>();
            Assert.Equal(2, sliders.Length);
            Assert.Equal(900f, module.ProcessSettings[ProcessParameter.Temperature]);
            // Temperature runs from 0 to 1200 °C, so the middle of the slider is 600.
            sliders[0].GetSettedValueSlider().value = 0.5f;
            Assert.Equal(600f, module.ProcessSettings[ProcessParameter.Temperature]);

            close.onClick.Invoke();
            Assert.False(window.gameObject.activeSelf);
        }

        [Fact]
        public void HoveringAResourceIconShowsItsPopUpAndLeavingHidesIt()
        {
            var burner = Burner();
            GiveButtons(_uiService.Get<UITechCardWindow>().ButtonsProvider);
            _container.Instantiate<UITechCardInteractor>(new object[] { burner, burner.ModelId }).Init();
            var icon = _uiService.Get<UITechCardWindow>().OutputResourceContainer.GetComponentInChildren<UIResourceItemCellView>();
            // UIGameHudInteractor's two hover subscriptions; the HUD itself needs the started game of issue 9.
            UIResourcePopUpInteractor popUp = null;
            using var hoverStart = MessageBroker.Default.Receive<UIResourceHoverStartMessage>().Subscribe(message =>
            {
                popUp = _container.Instantiate<UIResourcePopUpInteractor>(new object[] { message.ResourceId });
                popUp.Init();
            });
            using var hoverEnd = MessageBroker.Default.Receive<UIResourceHoverEndMessage>().Subscribe(_ => popUp.Dispose());

            icon.OnPointerEnter(new PointerEventData(EventSystem.current));
            EngineLoop.Step();

            var window = _uiService.Get<UIResourcePopUpWindow>();
            Assert.True(window.gameObject.activeSelf);
            Assert.Contains(window.GetComponentsInChildren<TMP_Text>(), label => label.text == "Quicklime");

            icon.OnPointerExit(new PointerEventData(EventSystem.current));
            Assert.False(window.gameObject.activeSelf);
        }

#if WAITS_FOR_ISSUE_9
        // Waits for DemolishInteractor to compile (it reads GameplayEntity, which comes into the build with the
        // GameplayLoopState chain) and for the lead's boot of a started game in tests (issue 9): StartedGame below
        // stands for that helper and is renamed to it. Then drop the #if.
        [Fact]
        public void DemolishButtonSwitchesTheModeOnAndAClickClearsAConveyorCell()
        {
            var game = StartedGame.Boot();
            var scene = game.Container.Resolve<EntityStorage>().GetSingleByType<SceneLocationEntity>();
            var commands = game.Container.Resolve<ICommandStorage>();
            var cell = new Vector2Int(25, 25);
            commands.Get<ConstructTransporterCommand>().BuildOneCellTransporter(StructureKeys.ConveyorBelt, cell, CellSide.Forward);
            Assert.True(scene.OccupatedCells.ContainsKey(cell));

            var demolish = GiveButtons(game.Container.Resolve<IUIService>().Get<UIDemolishWindow>().ButtonsProvider, "demolish")["demolish"];
            demolish.onClick.Invoke();
            Assert.True(game.Container.Resolve<IFlagsManager>().HasFlag<UiClicksDisableFlag>());

            var world = commands.Get<DefineGridCoordinatesCommand>().GridToWorldPosition(scene, cell);
            UnityEngine.InputSystem.Mouse.current.position = Camera.main.WorldToScreenPoint(world);
            UnityEngine.InputSystem.Mouse.current.leftButton = true;
            EngineLoop.Step();
            UnityEngine.InputSystem.Mouse.current.leftButton = false;
            EngineLoop.Step();

            Assert.False(scene.OccupatedCells.ContainsKey(cell));
        }
#endif
    }
}
