/*
 * Tests a started game through its container, one fresh game per test, since xUnit builds a new
 * class instance for each test. The constructor boots the game, sets the skip-tutorial flag,
 * presses Play, and keeps the command storage and the scene's location. Tests reach game logic
 * through commands and entities. They advance frames with EngineLoop.Step so that deferred work
 * runs before they assert. Input is simulated by setting keyboard and mouse state between steps.
 * Shared helpers build structures instantly facing Forward, lay a belt line from a crusher to a
 * burner, press keys, click HUD buttons, and find the ground point at the screen's centre.
 */
using System.Collections.Generic;
using System.Linq;
using CommandService;
using EntityService;
using Game.SaveLoadModule;
using Game.Utils;
using Services;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The grid, the pools, placement, storages and saving, in a game past its Play button.</summary>
    public class GameplayTests
    {
        /// <summary>
        /// The booted game; every service and the container the tests use are resolved from it.
        /// </summary>
        private readonly StartedGame _game;
        private readonly ICommandStorage _commands;
        private readonly SceneLocationEntity _location;

        public GameplayTests()
        {
            _game = StartedGame.Boot();
            // The flag is added before Play so it is already set when the session starts.
            _game.Resolve<IFlagsManager>().AddFlag<SkipTutorialFlag>();
            _game.Play();
            // Looked up after Play, so the tests work on the started session's commands and
            // location.
            _commands = _game.Resolve<ICommandStorage>();
            _location = _game.Resolve<EntityStorage>().GetSingleByType<SceneLocationEntity>();
        }

        [Fact]
        public void ScreenPointTurnsIntoTheGridCellUnderIt()
        {
            // Round trip: cell (12, 7) goes to a world point, then to a screen point, and must
            // come back as the same cell.
            var cell = new Vector2Int(12, 7);
            var world = _commands.Get<DefineGridCoordinatesCommand>().GridToWorldPosition(_location, cell, true);
            var screen = Camera.main.WorldToScreenPoint(world);

            // The cast reports whether the screen point hit the grid; here it has to hit.
            Assert.True(_commands.Get<CastClickRayCommand>().ScreenPointToGridPos(screen, out var gridPos));
            Assert.Equal(cell, gridPos);
        }

        [Fact]
        public void PooledViewSpawnsWithItsProtocolAndReturnsToItsGroup()
        {
            var parent = new GameObject("parent").transform;
            var despawn = new ReactiveCommand();
            var protocol = new StructureViewProtocol
            {
                Parent = parent, Position = new Vector3(4, 0, 6), Scale = Vector3.one, DespawnCommand = despawn
            };

            // The factory spawns the view under the protocol's parent, at its position.
            var view = _game.Resolve<StructureView.Factory>().Create(protocol);
            Assert.True(view.gameObject.activeInHierarchy);
            Assert.Same(parent, view.transform.parent);
            Assert.Equal(new Vector3(4, 0, 6), view.transform.position);

            // Executing the protocol's despawn command sends the view back: it is deactivated and
            // moved under a group object named after its type.
            despawn.Execute();
            Assert.False(view.gameObject.activeSelf);
            Assert.Equal("StructureView", view.transform.parent.name);
            // Creating again with the same protocol hands back that very instance, so it was
            // reused from the pool and not built anew.
            Assert.Same(view, _game.Resolve<StructureView.Factory>().Create(protocol));
        }

        [Fact]
        public void PlacedStructureTakesItsCellsAndASecondPlacementThereIsRefused()
        {
            var check = _commands.Get<CheckBuildingConstructionConditionsCommand>();
            var cell = new Vector2Int(9, 11);
            // Cell (9, 11) is free before the placement.
            Assert.True(check.IsConstructionAvailable(StructureKeys.LimestoneCrusher, _location, cell, CellSide.Forward));

            // Built without InstantConstruction, so the cell is taken from the moment the
            // structure is created.
            _commands.Get<CreateStructureCommand>().Execute(new CreateStructureCommand.StructureCreatingProtocol
            {
                ModelId = StructureKeys.LimestoneCrusher, InitialCellPos = cell, Orientation = CellSide.Forward
            });

            // OccupiedCells maps each taken cell to its occupant, whose ModelId names what stands
            // there.
            Assert.Equal(StructureKeys.LimestoneCrusher, _location.OccupiedCells[cell].ModelId);
            Assert.False(check.IsConstructionAvailable(StructureKeys.LimestoneCrusher, _location, cell, CellSide.Forward));
        }

        /// <summary>The placing check refuses a structure's slot that another structure has taken.</summary>
        [Fact]
        public void ASlotTakenByAnotherStructureIsRefused()
        {
            // The crusher's lock map lists the slots it is fixed to; the first one gives both a
            // cell and an orientation.
            var slot = _game.Resolve<ModelService.IModelStorage>().GetItem<StructureLockMapModel>(StructureKeys.LimestoneCrusher).FixedPositions[0];
            _commands.Get<CreateStructureCommand>().Execute(new CreateStructureCommand.StructureCreatingProtocol
            {
                ModelId = StructureKeys.LimestoneStorage, InitialCellPos = slot.GridPos, Orientation = slot.Orientation
            });

            // GetCheckPredicate returns a check of a single cell for this model and orientation;
            // the slot's cell now fails it.
            var check = _commands.Get<CheckBuildingConstructionConditionsCommand>().GetCheckPredicate(StructureKeys.LimestoneCrusher, _location, slot.Orientation);
            Assert.False(check(slot.GridPos));
        }

        /// <summary>A line of one cell is one belt, paid once, whose construction gets its urgent button.</summary>
        [Fact]
        public void ALineOfOneCellBuildsOneBeltWithItsConstructionButton()
        {
            var cell = new Vector2Int(3, 3);
            // The honey amount is a live value, read before and after the build; it starts at 0 if
            // it was never set.
            var honey = _game.Resolve<EntityStorage>().GetSingleByType<SessionDataContainer>().Currency.Get<float>("resource_honey", 0);
            var before = honey.Value;

            // Start and end are the same cell, with a count of 1 and that one cell's data, so
            // exactly one belt is laid.
            _commands.Get<ConstructTransporterCommand>().BuildTransportersLine(
                "conveyor_belt", cell, cell, CellSide.Forward, CellSide.Forward, 1, new[] { _location.GetCellData(cell) });
            // One frame lets the new construction show its urgent button.
            EngineLoop.Step();

            // Paid once: with 100 honey and a belt costing 10, the value read afterwards is 90.
            Assert.Equal(before - _game.Resolve<ModelService.IModelStorage>().GetItem<StructureModel>("conveyor_belt").ConstructionCost, honey.Value);
            Assert.Single(Object.FindObjectsOfType<Game.Structures.UI.UIUrgentView>());
        }

        /// <summary>The starter line's crusher sits past the belts from the storage, which all stay.</summary>
        [Fact]
        public void TheStarterSceneKeepsEveryBeltOfItsLine()
        {
            // Instantiated through the container so the dev setup command gets its dependencies
            // injected.
            _game.Container.Instantiate<DevelopUtils.Dev_InitialSceneSetupCommand>().Execute();

            // Only occupants whose model is a belt are counted; the crusher and storage cells are
            // not.
            Assert.Equal(12, _location.OccupiedCells.Values.Count(occupant => occupant.ModelId == "conveyor_belt"));
        }

        [Fact]
        public void ABeltLinesChainIsKeptWhileOtherConnectionsAreMade()
        {
            // The single list of all transportation chains in the session.
            var chains = _game.Resolve<EntityStorage>().GetSingleByType<EntitiesList<TransportationChain>>();
            var (crusher, _, _) = BuildBeltLine();
            // Single also checks that building the line made exactly one chain.
            var chain = chains.Single();
            // From the crusher's output over four belts into the burner's input.
            Assert.Equal(5, chain.Length);

            // Two belts in a row elsewhere make one more connection.
            Build(StructureKeys.ConveyorBelt, new Vector2Int(30, 30));
            Build(StructureKeys.ConveyorBelt, new Vector2Int(30, 31));
            // Three frames let new connections and chains be worked out before checking.
            EngineLoop.Step(3);

            // The same chain instance is still the only one, so it was neither rebuilt nor merged.
            Assert.Same(chain, chains.Single());
            Assert.Equal(5, chain.Length);
            // The chain's StartConnectionId indexes the connections list; that connection must
            // still send from the crusher's output.
            Assert.Same(crusher.OutputPorts[0], _game.Resolve<EntityStorage>().GetSingleByType<ConnectionsListEntity>()[chain.StartConnectionId].SendingPort);
        }

        [Fact]
        public void AReceivingPortBuiltOverAnotherTakesItsConnection()
        {
            // Connections are looked up by sending port through TryGetConnection, and can be
            // enumerated as pairs.
            var connections = _game.Resolve<EntityStorage>().GetSingleByType<ConnectionsListEntity>();
            var (_, lastBelt, burner) = BuildBeltLine();
            var beltOutput = lastBelt.OutputPorts[0];

            // The create command puts a second burner on the first one's cells, so its input port takes the same position.
            var second = Build(StructureKeys.LimestoneBurner, burner.GridPosition);
            // Three frames let the connections be reworked around the new burner.
            EngineLoop.Step(3);

            // No connection still receives on the covered burner's input.
            Assert.DoesNotContain(connections, pair => pair.Value.ReceivingPort == burner.InputPorts[0]);
            Assert.True(connections.TryGetConnection(beltOutput, out var connection));
            Assert.Same(second.InputPorts[0], connection.ReceivingPort);

            // The sending port connected anew: removing its older connection leaves it found by its newer one.
            connections.AddConnection(burner.InputPorts[0], beltOutput);
            // The ID removed is that of the connection made earlier, to the second burner.
            connections.RemoveConnection(connection.ID);
            Assert.True(connections.TryGetConnection(beltOutput, out var newer));
            Assert.Same(burner.InputPorts[0], newer.ReceivingPort);
        }

        [Fact]
        public void ADemolishedBeltIsReleased()
        {
            var belt = BuildAndDemolishABelt(new Vector2Int(30, 30));
            EngineLoop.Step(3);
            // A full collection, with finalizers waited for, reclaims the belt if nothing still
            // references it.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            // The weak reference is dead only if no list, chain or view kept the belt.
            Assert.False(belt.IsAlive);
        }

        /// <summary>
        /// NoInlining keeps the belt's strong reference in this method's own frame, so no local of
        /// the calling test can keep it reachable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private System.WeakReference BuildAndDemolishABelt(Vector2Int cell)
        {
            // Only a weak reference to the belt leaves this method.
            var belt = new System.WeakReference(Build(StructureKeys.ConveyorBelt, cell));
            EngineLoop.Step(3);
            // Clearing the belt's cell demolishes it.
            _commands.Get<DemolishStructuresCommand>().ClearCell(cell);
            return belt;
        }

        /// <summary>The crusher and the burner in their slots, built at once, and belts from the one's output to the other's input.</summary>
        private (TransportingStructure Crusher, TransportingStructure LastBelt, TransportingStructure Burner) BuildBeltLine()
        {
            // The crusher's and the burner's cells are on the same column, at (9, 11) and (9, 18).
            var crusher = Build(StructureKeys.LimestoneCrusher, new Vector2Int(9, 11));
            var burner = Build(StructureKeys.LimestoneBurner, new Vector2Int(9, 18));
            var output = crusher.OutputPorts[0];
            TransportingStructure belt = null;
            // Starting one cell past the crusher's output and stepping along the output's side,
            // this builds a belt on every cell up to the burner's input cell. The loop ends only
            // if the burner's input lies on that line. Afterwards, belt holds the last belt built,
            // the one next to the burner.
            for (var cell = output.WorldGridPos + output.CellSide.ToVector2Int(); cell != burner.InputPorts[0].WorldGridPos; cell += output.CellSide.ToVector2Int())
                belt = Build(StructureKeys.ConveyorBelt, cell);
            // Three frames let the ports of the new structures connect.
            EngineLoop.Step(3);
            return (crusher, belt, burner);
        }

        /// <summary>
        /// Builds instantly, facing Forward; the cast throws if the created structure is not a
        /// TransportingStructure.
        /// </summary>
        private TransportingStructure Build(string modelId, Vector2Int cell) =>
            (TransportingStructure)_commands.Get<CreateStructureCommand>().Execute(new CreateStructureCommand.StructureCreatingProtocol
            {
                ModelId = modelId, InitialCellPos = cell, Orientation = CellSide.Forward, InstantConstruction = true
            });

        [Fact]
        public void ProducerStoragesHoldItsRecipesResources()
        {
            var config = _game.Resolve<StorageConfigsManager>().GetStorageConfig(StructureKeys.LimestoneBurner);

            Assert.True(config.HaveInputStorage && config.HaveOutputStorage);
            // The burner's input takes only crushed limestone, and its output only quicklime.
            Assert.Equal(new[] { "crushed_limestone" }, config.InputStorageCapacity.Keys);
            Assert.Equal(new[] { "quicklime" }, config.OutputStorageCapacity.Keys);
            // The tutorial quest's quicklime has to fit in the burner's output, its only tracked storage.
            var quest = _game.Resolve<ModelService.IModelStorage>().GetItem<QuestModule.QuestModel>("produce_soda_tutorial_quest");
            // Capacity must be at least the quest's task amount, so the quest can be finished from
            // that storage alone.
            Assert.True(config.OutputStorageCapacity["quicklime"] >= quest.TaskList["quicklime"]);
            // The limestone storage has no input storage in its config.
            Assert.False(_game.Resolve<StorageConfigsManager>().GetStorageConfig(StructureKeys.LimestoneStorage).HaveInputStorage);
        }

        [Fact]
        public void AStorageNeitherOverfillsNorGivesMoreThanItHoldsUnreserved()
        {
            var structure = (ModularStructure)_commands.Get<CreateStructureCommand>().Execute(new CreateStructureCommand.StructureCreatingProtocol
            {
                ModelId = StructureKeys.LimestoneStorage, InitialCellPos = new Vector2Int(9, 11), Orientation = CellSide.Forward, InstantConstruction = true
            });
            // Cast to StorageObject to reach Capacity, Content and reservations.
            var storage = (StorageObject)structure.InputStorage;
            var capacity = storage.Capacity["Limestone"];
            ProductionResourcePortion Portion(int volume) => new() { Type = "Limestone", Volume = volume };
            // Reads 0 when no limestone has ever been stored.
            int Held() => storage.Content.GetValueOrDefault("Limestone");

            // A portion that has to fit whole and does not is refused, and the storage keeps nothing of it.
            _commands.Get<AddResourceToBuildingCommand>().Execute(structure, Portion(capacity + 1), true);
            Assert.Equal(0, Held());
            // The storage now holds 5 units.
            _commands.Get<AddResourceToBuildingCommand>().Execute(structure, Portion(5), true);

            // Portions of one type asking more together than is held, or a reserved crate, are not handed out.
            Assert.False(storage.TryGetResources(new[] { Portion(3), Portion(3) }));
            Assert.False(storage.TryGetResource(Portion(6), out _));
            Assert.True(storage.TryReserveAnyResourceForSending(IResourcesFilter.Any, out var crate));
            // Held goes from 5 to 3 once the crate is taken, so the crate reserved 2. That leaves
            // 3 unreserved, fewer than the 4 asked for.
            Assert.False(storage.TryGetResources(new[] { Portion(4) }));
            // Handing over the reserved portion by its ticket is what removes it from the content.
            storage.OnReservedPortionGet(crate.Ticket);
            Assert.Equal(3, Held());
        }

        [Fact]
        public void ArrowKeysMoveTheCameraAndTheScrollZoomsIt()
        {
            var camera = Camera.main.transform;
            var start = camera.position;
            // Holding the down arrow for 30 frames lowers both x and z, so the camera moves along
            // a diagonal in world space.
            Keyboard.current[Key.DownArrow] = true;
            EngineLoop.Step(30);
            Keyboard.current[Key.DownArrow] = false;
            Assert.True(camera.position.x < start.x && camera.position.z < start.z);

            // The scroll's step is scaled by the mouse level of the settings window.
            var ui = _game.Resolve<IUIService>();
            // Clicking opens the settings window, which is then fetched from the UI service.
            Click(ui.Get<UIGameHudWindow>().ButtonsProvider, "settings");
            var settings = ui.Get<UIHudSettingsWindow>();
            // The mouse slider is found by name and set to 1.
            settings.GetComponentsInChildren<Slider>().Single(slider => slider.name == "mouseSlider").value = 1;
            Click(settings.ButtonsProvider, "close");
            // Once the camera has settled, a scroll notch zooms along its view: the point at the screen's centre stays.
            EngineLoop.Step(120);
            // Zoom is the camera's local z.
            var zoom = camera.localPosition.z;
            var centre = ScreenCentreOnTheGround();
            // One scroll notch up, seen in the next frame.
            Mouse.current.scroll = new Vector2(0, 1);
            EngineLoop.Step();
            // Local z grows by exactly the view's perspective zoom speed, within 3 decimals; the
            // CameraView sits on the camera's grandparent.
            Assert.Equal(zoom + camera.parent.parent.GetComponent<CameraView>().ZoomSpeedPerspective, camera.localPosition.z, 3);
            // Less than 0.01 of drift at the screen centre shows the zoom moved along the viewing
            // ray.
            Assert.True(Vector3.Distance(centre, ScreenCentreOnTheGround()) < 0.01f);
        }

        /// <summary>Demolish mode holds the camera still, arrow keys too, and lets it go when its session ends.</summary>
        [Fact]
        public void DemolishModeHoldsTheCameraUntilItsSessionEnds()
        {
            var camera = Camera.main.transform;
            // The camera is allowed to settle first, so any further motion comes from input.
            EngineLoop.Step(120);
            var start = camera.position;
            // X turns demolish mode on.
            Press(Key.X);

            Keyboard.current[Key.DownArrow] = true;
            EngineLoop.Step(30);
            Keyboard.current[Key.DownArrow] = false;
            // The camera stays within 0.01 of where it was, though the arrow was held for 30
            // frames.
            Assert.True(Vector3.Distance(start, camera.position) < 0.01f);

            // Disposing the gameplay entity ends the session.
            _game.Resolve<EntityStorage>().GetSingleByType<GameplayEntity>().Dispose();
            Assert.False(_game.Resolve<IFlagsManager>().HasFlag<BlockCameraControlsFlag>());
        }

        /// <summary>A demolish drag pressed off the grid, above the horizon, clears nothing when it ends on it.</summary>
        [Fact]
        public void ADemolishDragPressedOffTheGridClearsNothing()
        {
            var cast = _commands.Get<CastClickRayCommand>();
            // The cell at the screen's centre; the belt goes one cell diagonally off it, so the
            // drag would cross it.
            cast.ScreenPointToGridPos(0.5f * new Vector2(Screen.width, Screen.height), out var centre);
            var belt = centre - new Vector2Int(1, 1);
            _commands.Get<CreateStructureCommand>().Execute(new CreateStructureCommand.StructureCreatingProtocol
            {
                ModelId = "conveyor_belt", InitialCellPos = belt, Orientation = CellSide.Forward
            });
            Press(Key.X);

            // A pointer a hundred screen heights up misses the grid.
            Mouse.current.position = new Vector2(Screen.width / 2f, Screen.height * 100f);
            EngineLoop.Step();
            // Press, move to the centre, and release, each in its own frame, as a drag.
            Mouse.current.leftButton = true;
            EngineLoop.Step();
            Mouse.current.position = 0.5f * new Vector2(Screen.width, Screen.height);
            EngineLoop.Step();
            Mouse.current.leftButton = false;
            EngineLoop.Step();

            // The belt still stands, so the drag cleared nothing.
            Assert.Equal("conveyor_belt", _location.OccupiedCells[belt].ModelId);
        }

        private static void Press(Key key)
        {
            // Down and up are each held for a frame, so the game sees both a press and a release.
            Keyboard.current[key] = true;
            EngineLoop.Step();
            Keyboard.current[key] = false;
            EngineLoop.Step();
        }

        private static Vector3 ScreenCentreOnTheGround()
        {
            // Casts the ray through the viewport's centre onto the ground plane at y = 0 and
            // returns the point it hits.
            var ray = Camera.main.ViewportPointToRay(0.5f * Vector2.one);
            new Plane(Vector3.up, Vector3.zero).Raycast(ray, out var distance);
            return ray.GetPoint(distance);
        }

        /// <summary>Clicks the button of the key, which has to be shown, as a player can.</summary>
        private static void Click(Game.UI.IButtonsProvider buttons, string key)
        {
            Assert.True(Shown(buttons, key));
            // Invokes the button's onClick directly, after asserting that the button is shown.
            buttons.GetButtonRect(key).GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// activeInHierarchy is false when any parent is hidden, not only the button itself.
        /// </summary>
        private static bool Shown(Game.UI.IButtonsProvider buttons, string key) => buttons.GetButtonRect(key).gameObject.activeInHierarchy;

        [Fact]
        public void TheHudsSpeedButtonsStayShownWhenX3IsClicked()
        {
            var buttons = _game.Resolve<IUIService>().Get<UIGameHudWindow>().ButtonsProvider;
            Assert.True(Shown(buttons, "pause") && Shown(buttons, "acceleration"));

            // The acceleration button sets time to run three times as fast.
            Click(buttons, "acceleration");

            Assert.Equal(3f, Time.timeScale);
            Assert.True(Shown(buttons, "normalSpeed") && Shown(buttons, "pause"));
        }

        [Fact]
        public void DisposingTheSessionSavesItsClockAndUnitsAndHidesTheHud()
        {
            // A hundred frames let game time move past zero.
            EngineLoop.Step(100);
            var entities = _game.Resolve<EntityStorage>();
            var gameplay = entities.GetSingleByType<GameplayEntity>();
            // Game time defaults to TimeSpan.Zero when it has not been set.
            var time = entities.GetSingleByType<TimeManagement.GameTimeEntity>().Stats.Get("game_time_value", System.TimeSpan.Zero).Value;
            // Guids of the session's units, in set order, compared later with the saved order.
            var units = gameplay.Stats.Get<HashSet<Units.UnitEntity>>(GameplayEntity.Units).Value.Select(unit => unit.Guid).ToArray();

            gameplay.Dispose();

            // Disposing the session saved progress to PlayerPrefs under ProgressKey as a
            // serialized string.
            var saved = PlayerPrefs.GetString(SaveProgressCommand.ProgressKey).ToDeserialized<PlayerProgress>();
            Assert.Equal(time, saved.TimeData);
            Assert.NotEmpty(units);
            Assert.Equal(units, saved.UnitsData.Select(unit => unit.Id));
            Assert.Null(Object.FindObjectOfType<UIGameHudWindow>());
            // The build-mode flag is cleared along with the HUD.
            Assert.False(_game.Resolve<IFlagsManager>().HasFlag<CanHandleUIBuildModeFlag>());
        }

        [Fact]
        public void SavedProgressLoadsBack()
        {
            var progress = _game.Resolve<IProgressService>();
            _commands.Get<SaveProgressCommand>().SaveProgress();
            var saved = progress.Progress;
            // Progress is cleared so that a successful load is what fills it again.
            progress.Progress = null;

            Assert.True(_commands.Get<LoadProgressCommand>().LoadProgress());
            Assert.Equal(saved.TimeData, progress.Progress.TimeData);
            // Units are compared by id, model and ground position only; the y coordinate is not
            // compared.
            Assert.Equal(saved.UnitsData.Select(unit => (unit.Id, unit.ModelId, unit.Position.x, unit.Position.z)),
                progress.Progress.UnitsData.Select(unit => (unit.Id, unit.ModelId, unit.Position.x, unit.Position.z)));
        }
    }
}
