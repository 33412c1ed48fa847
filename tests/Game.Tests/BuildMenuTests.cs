/*
 * Drives the build menu through a booted game and checks what it changes. StartGame boots the
 * game, sets the skip-tutorial flag before Play and runs frames until the tab window exists, then
 * keeps the container and the gameplay and selection entities that the other helpers read. Buttons
 * are pressed by invoking their onClick and stepping one frame. Mouse buttons and keys are set on
 * the input devices and held across EngineLoop.Step calls. Two tests skip the game and build only
 * a pool in a new container, to check a locked tab and a reused building cell.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using EntityService;
using LocalizationService;
using Services;
using TMPro;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// Job 8 in a started game: the HUD's category tabs open the building grid, and a building
    /// picked there starts its placement.
    /// </summary>
    public class BuildMenuTests
    {
        private const string Crusher = "limestone_crusher";

        /// <summary>
        /// Set by StartGame; tests that build their own container leave these null.
        /// </summary>
        private DiContainer _container;
        private GameplayEntity _gameplay;
        private IConstructionSelectionEntity _selection;

        public BuildMenuTests()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void ChoosingACategoryAndABuildingPutsItsIdInTheSelectionAndEntersPlacement()
        {
            StartGame();
            Click(CategoryTab("category_production"));
            Assert.True(Window<UIBuildTabItemsWindow>().gameObject.activeSelf);

            Click(BuildingCell(Crusher));

            Assert.Equal(Crusher, _selection.SelectedStructureIdProperty.Value);
            // -1 means no category is open.
            Assert.Equal(-1, CategoryIndex);
            Assert.False(Window<UIBuildTabItemsWindow>().gameObject.activeSelf);
            // BuildingModeBuildSelectionState shows the placement help for the chosen building.
            Assert.True(Window<BuildingModeHelpWindow>().gameObject.activeSelf);
        }

        [Fact]
        public void CancellingPlacementReopensTheLastCategory()
        {
            StartGame();
            Click(CategoryTab("category_production"));
            Click(BuildingCell(Crusher));

            RightClick();

            // Cancelling placement leaves "undefined" in the selection, whereas closing the grid,
            // checked in the next test, leaves an empty string.
            Assert.Equal("undefined", _selection.SelectedStructureIdProperty.Value);
            // 0 is the index kept for the production tab, the category reopened here.
            Assert.Equal(0, CategoryIndex);
            Assert.True(Window<UIBuildTabItemsWindow>().gameObject.activeSelf);
            Assert.False(Window<BuildingModeHelpWindow>().gameObject.activeSelf);
            // Reopening the grid must not leave a second crusher cell beside the first.
            Assert.Single(Cells(Crusher));
        }

        [Fact]
        public void ClosingTheGridEndsBuildModeWithNothingChosen()
        {
            StartGame();
            Click(CategoryTab("category_production"));

            Click(Window<UIBuildTabItemsWindow>().ButtonsProvider.GetButtonRect("close"));

            Assert.Equal(string.Empty, _selection.SelectedStructureIdProperty.Value);
            Assert.Equal(-1, CategoryIndex);
            Assert.False(_gameplay.Stats.Get<bool>(GameplayEntity.BuildModeKey).Value);
            Assert.False(Window<UIBuildTabItemsWindow>().gameObject.activeSelf);
        }

        /// <summary>
        /// Each round's states subscribe to the selection again; the states left must let go.
        /// </summary>
        [Fact]
        public void RoundsOfPickCancelAndCloseLeaveTheSelectionWithTheSameListeners()
        {
            StartGame();
            var listeners = new int[3];
            // Round 0 is compared with round 2, not with the count before the first round, so
            // listeners that the first round adds for good are allowed; a leak of one per round
            // would leave round 2 with two more than round 0.
            for (var round = 0; round < listeners.Length; round++)
            {
                Click(CategoryTab("category_production"));
                Click(BuildingCell(Crusher));
                RightClick();
                Click(Window<UIBuildTabItemsWindow>().ButtonsProvider.GetButtonRect("close"));
                listeners[round] = Listeners(_selection.SelectedStructureIdProperty);
            }

            Assert.Equal(listeners[0], listeners[2]);
        }

        /// <summary>
        /// The menu locks a tab by its localized name, which no English name matches, so the
        /// locked tab comes straight from the game's pool.
        /// </summary>
        [Fact]
        public void ALockedCategoryIgnoresTheClick()
        {
            // A bare container with no game: InitPool binds the button's factory into it, so the
            // Resolve below finds it.
            var container = new DiContainer();
            Frames.Await(UICategoryButton.InitPool(container, new GameObject("AssetProvider").AddComponent<AssetProvider>()));
            var clicks = 0;
            var protocol = new UICategoryButtonProtocol
            {
                CategoryId = "category_storage",
                CategoryName = "Хранение",
                IsLocked = true,
                Parent = new GameObject("CategoryContainer").transform,
                SelectedCommand = new ReactiveCommand<bool>(),
                ClickCommand = new ReactiveCommand<string>(),
                DespawnCommand = new ReactiveCommand(),
                CompositeDisposable = new CompositeDisposable()
            };
            protocol.ClickCommand.Subscribe(_ => clicks++);

            // Click presses the Button inside the spawned tab.
            Click(container.Resolve<UICategoryButton.Factory>().Create(protocol));

            Assert.Equal(0, clicks);
        }

        /// <summary>
        /// A pooled building cell spawned again for another building runs that building's click
        /// once.
        /// </summary>
        [Fact]
        public void AReusedBuildingCellRunsItsClickOnce()
        {
            var container = new DiContainer();
            Frames.Await(UIBuildingCellView.InitPool(container, new GameObject("AssetProvider").AddComponent<AssetProvider>()));
            var factory = container.Resolve<UIBuildingCellView.Factory>();
            var clicks = 0;
            // Each call builds new commands, so the second spawn's click reaches only the counter
            // subscribed to it.
            UIBuildingCellViewProtocol Protocol() => new UIBuildingCellViewProtocol
            {
                ModelId = Crusher,
                Parent = new GameObject("CellsContainer").transform,
                OnClickCommand = new ReactiveCommand<string>(),
                DespawnCommand = new ReactiveCommand(),
                CompositeDisposable = new CompositeDisposable()
            };
            var first = Protocol();
            var cell = factory.Create(first);
            // Despawning returns the cell to the pool, so the next Create hands back the same
            // object.
            first.DespawnCommand.Execute();
            var second = Protocol();
            second.OnClickCommand.Subscribe(_ => clicks++);

            Assert.Same(cell, factory.Create(second));
            Click(cell);

            // One click must give one count; two would mean the click fired twice for the reused
            // cell.
            Assert.Equal(1, clicks);
        }

        /// <summary>
        /// A right click drops the belt while its drag is held; the rotate key then has no line to
        /// lay again.
        /// </summary>
        [Fact]
        public void TheRotateKeyInADragWhoseBeltWasDroppedThrowsNothing()
        {
            StartGame();
            Click(CategoryTab("category_logistics"));
            Click(BuildingCell("conveyor_belt"));
            // Exceptions are looked for in what is written to Console.Out during the frames, so
            // the output is captured here and restored before the assert.
            var log = new StringWriter();
            var output = System.Console.Out;
            System.Console.SetOut(log);

            var commands = _container.Resolve<CommandService.ICommandStorage>();
            // The grid cell under the centre of the screen, where the drag starts.
            commands.Get<CastClickRayCommand>().ScreenPointToGridPos(0.5f * new Vector2(Screen.width, Screen.height), out var centre);
            MoveTo(centre);
            // Holding the left button over a frame starts the belt's drag at that cell.
            Mouse.current.leftButton = true;
            EngineLoop.Step();
            // Three cells up while the button is still held, so the belt spans a line of cells.
            MoveTo(centre + new Vector2Int(0, 3));
            RightClick();
            // R is held for one frame, then released together with the left button on the next.
            Keyboard.current[Key.R] = true;
            EngineLoop.Step();
            Keyboard.current[Key.R] = false;
            Mouse.current.leftButton = false;
            EngineLoop.Step();

            System.Console.SetOut(output);
            Assert.DoesNotContain("Exception", log.ToString());
        }

        /// <summary>
        /// Puts the mouse over a grid cell by mapping it to world space and then to screen space
        /// with the main camera, and steps one frame so the game reads the move.
        /// </summary>
        private void MoveTo(Vector2Int cell)
        {
            var grid = _container.Resolve<CommandService.ICommandStorage>().Get<DefineGridCoordinatesCommand>();
            Mouse.current.position = Camera.main.WorldToScreenPoint(grid.GridToWorldPosition(cell, true));
            EngineLoop.Step();
        }

        private int CategoryIndex => _gameplay.Stats.Get<int>(GameplayEntity.BuildModeCategoryIndex).Value;

        private T Window<T>() where T : UISimpleWindow => _container.Resolve<IUIService>().Get<T>();

        /// <summary>
        /// The tabs are spawned under the tab window in the order of BuildCategories.
        /// </summary>
        private Component CategoryTab(string categoryId) =>
            Window<UIBuildTabMenuWindow>().CategoryContainer.GetChild(_gameplay.BuildCategories.IndexOf(categoryId));

        /// <summary>
        /// Single throws when no cell, or more than one, carries the building's name.
        /// </summary>
        private Component BuildingCell(string modelId) => Cells(modelId).Single();

        /// <summary>
        /// Cells are matched by the localized building name on their labels.
        /// GetComponentsInChildren without true skips inactive objects, so despawned pool cells are
        /// not counted.
        /// </summary>
        private UIBuildingCellView[] Cells(string modelId)
        {
            var name = _container.Resolve<ILocalization>().Get(LocalizationKeys.ToBuildingName(modelId));
            return Window<UIBuildTabItemsWindow>().CellsContainer.GetComponentsInChildren<UIBuildingCellView>()
                .Where(cell => cell.GetComponentsInChildren<TextMeshProUGUI>().Any(label => label.text == name))
                .ToArray();
        }

        /// <summary>
        /// Counts a ReactiveProperty's subscribers by walking the nodes from its private root field
        /// along each node's Next property; a property with no subscriber has a null root and gives
        /// 0. It reads UniRx internals by name, so it breaks if those names change.
        /// </summary>
        private static int Listeners<T>(ReactiveProperty<T> property)
        {
            var count = 0;
            var node = typeof(ReactiveProperty<T>).GetField("root", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(property);
            for (; node != null; node = node.GetType().GetProperty("Next").GetValue(node))
                count++;
            return count;
        }

        /// <summary>
        /// Press and release fall on separate frames so the game sees both.
        /// </summary>
        private static void RightClick()
        {
            Mouse.current.rightButton = true;
            EngineLoop.Step();
            Mouse.current.rightButton = false;
            EngineLoop.Step();
        }

        /// <summary>
        /// onClick runs its listeners at once; the frame step lets what the game does in its frame
        /// loop follow. Only the first Button under the view is pressed.
        /// </summary>
        private static void Click(Component view)
        {
            view.GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.Step();
        }

        /// <summary>
        /// The player's way in: Play on the main screen, with the tutorial skipped (as
        /// Dev_DevelopFlagsSetter does), until the build tabs are on the HUD.
        /// </summary>
        private void StartGame()
        {
            var game = StartedGame.Boot();
            // The flag is added before Play so the game starts without the tutorial.
            game.Resolve<IFlagsManager>().AddFlag<SkipTutorialFlag>();
            game.Play();
            // Play's effects arrive over frames, so frames run until the tab window exists.
            Frames.Until(() => Object.FindObjectOfType<UIBuildTabMenuWindow>() != null, 2000);

            _container = game.Container;
            var entityStorage = game.Resolve<EntityStorage>();
            _gameplay = entityStorage.GetSingleByType<GameplayEntity>();
            _selection = entityStorage.GetSingleByType<IConstructionSelectionEntity>();
        }
    }
}
