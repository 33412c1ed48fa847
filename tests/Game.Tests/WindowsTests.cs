/*
 * Boots the game, skips the tutorial and enters gameplay for every test, then works the HUD's
 * windows as a player would: world clicks through the mouse and the engine loop, button presses
 * through IButtonsProvider, and pointer events on resource icons. Results are read back from the
 * windows' labels and from the game's entities: a production module's settings, the scene's
 * occupied cells, the session currencies and quest progress. Helpers build a finished limestone
 * burner at a fixed cell and apply the tutorial quest through the HUD, and several tests build on
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandService;
using EntityService;
using Game.QuestModule;
using Game.UI;
using Services;
using TMPro;
using UIService;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The tech card, demolish, resource pop-up and quest windows in a started game (tutorial skipped), through the
    /// HUD and the demolish interactor that GameplayLoopState adds.
    /// </summary>
    public class WindowsTests
    {
        private readonly StartedGame _game;
        private readonly SceneLocationEntity _scene;
        private readonly ICommandStorage _commands;
        private readonly IUIService _uiService;

        public WindowsTests()
        {
            _game = StartedGame.Boot();
            // Added before Play, so gameplay starts with the tutorial skipped.
            _game.Resolve<IFlagsManager>().AddFlag<SkipTutorialFlag>();
            _game.Play();
            // The scene entity whose OccupiedCells maps a grid cell to the structure on it.
            _scene = _game.Resolve<EntityStorage>().GetSingleByType<SceneLocationEntity>();
            _commands = _game.Resolve<ICommandStorage>();
            _uiService = _game.Resolve<IUIService>();
        }

        /// <summary>A finished burner on its plot of the lock map.</summary>
        private ModularStructure BuildBurner()
        {
            // Cell (9, 18) with instant construction, so the burner is finished when this returns.
            return (ModularStructure)_commands.Get<CreateStructureCommand>().Execute(new CreateStructureCommand.StructureCreatingProtocol
            {
                ModelId = StructureKeys.LimestoneBurner,
                InitialCellPos = new Vector2Int(9, 18),
                Orientation = CellSide.Forward,
                InstantConstruction = true
            });
        }

        /// <summary>A left click at the screen point of a world position, one frame down and one up.</summary>
        private static void Click(Vector3 world)
        {
            // Puts the mouse where the main camera projects the world point.
            Mouse.current.position = Camera.main.WorldToScreenPoint(world);
            Mouse.current.leftButton = true;
            // Two steps, so the press and the release land in separate frames, as in a real click.
            EngineLoop.Step();
            Mouse.current.leftButton = false;
            EngineLoop.Step();
        }

        private UITechCardWindow OpenTechCard(ModularStructure burner)
        {
            // A click on the burner's view opens its tech card. Get then returns that same window
            // instance.
            Click(burner.StructureView.Transform.position);
            return _uiService.Get<UITechCardWindow>();
        }

        private static void Press(IButtonsProvider buttons, string key)
        {
            // Fails if the button is hidden, so a press never lands on an inactive button.
            Assert.True(buttons.GetButtonRect(key).gameObject.activeInHierarchy);
            buttons.GetButtonRect(key).GetComponent<Button>().onClick.Invoke();
            // One step lets the press take effect before the caller checks the result.
            EngineLoop.Step();
        }

        /// <summary>The tutorial's quest, applied through the HUD's quest button and the quest window.</summary>
        private IQuest ApplyQuest()
        {
            // Created first, so the quest window has this quest to apply.
            var quest = _game.Resolve<EntityStorage>().GetSingleByType<QuestSystemEntity>().CreateQuest("produce_soda_tutorial_quest");
            Press(_uiService.Get<UIGameHudWindow>().ButtonsProvider, UIGameHudWindow.QuestButtonKey);
            Press(_uiService.Get<QuestWindow>().ButtonsProvider, QuestWindow.ApplyButtonKey);
            Assert.Equal(QuestStatus.InProgress, quest.Status.Value);
            return quest;
        }

        /// <summary>
        /// Only active labels, since GetComponentsInChildren without includeInactive skips inactive
        /// ones.
        /// </summary>
        private static string[] Labels(Component view) =>
            view.GetComponentsInChildren<TMP_Text>().Select(label => label.text).ToArray();

        [Fact]
        public void ClickingABurnerOpensItsTechCardWithTheRecipeAndItsSliderSetsTheProcess()
        {
            var burner = BuildBurner();
            var module = (ProductionModule)burner.Modules[StructureModuleType.Production];

            var window = OpenTechCard(burner);

            Assert.True(window.gameObject.activeSelf);
            Assert.Contains("Limestone burner", Labels(window));
            var input = window.GetComponentsInChildren<UITechCardInputResourceCellView>().Single();
            var output = window.OutputResourceContainer.GetComponentsInChildren<UITechCardOutputResourceCellView>().Single();
            // The recipe reads x2 on the one input cell and x1 on the one output cell.
            Assert.Contains("x2", Labels(input));
            Assert.Contains("x1", Labels(output));

            var sliders = window.ParametersZone.GetComponentsInChildren<UITechCardSettingParamCellView>();
            Assert.Equal(2, sliders.Length);
            // Temperature starts at 900 before the slider is touched.
            Assert.Equal(900f, module.ProcessSettings[ProcessParameter.Temperature]);
            // Temperature runs from 0 to 1200 °C, so the middle of the slider is 600.
            sliders[0].GetSettedValueSlider().value = 0.5f;
            Assert.Equal(600f, module.ProcessSettings[ProcessParameter.Temperature]);

            // Close leaves the window inactive.
            window.ButtonsProvider.GetButtonRect("close").GetComponent<Button>().onClick.Invoke();
            Assert.False(window.gameObject.activeSelf);
        }

        [Fact]
        public void TheVideoPopUpOffersReplayAfterTheClip()
        {
            // Play on the tech card opens the video pop-up.
            OpenTechCard(BuildBurner()).GetComponentsInChildren<Button>().Single(button => button.name == "playButton").onClick.Invoke();
            var replay = _uiService.Get<UITechCardVideoPopWindow>().GetComponentsInChildren<Button>().Single(button => button.name == "replayButton");

            // Replay is disabled while the clip plays and must become interactable within 120
            // frames.
            Assert.False(replay.interactable);
            Frames.Until(() => replay.interactable, 120);
        }

        [Fact]
        public void TheHudShowsHoneyAndEnergyApart()
        {
            var currency = _game.Resolve<EntityStorage>().GetSingleByType<SessionDataContainer>().Currency;
            // Adds 7 honey and 3 energy, then looks for each total, with no decimals and an x
            // suffix, as a separate label.
            currency.Get<float>("resource_honey", 0).Add(7);
            currency.Get<float>("energy", 0).Add(3);

            var labels = Labels(_uiService.Get<UIGameHudWindow>());
            Assert.Contains($"{currency.Get<float>("resource_honey", 0).Value:0}x", labels);
            Assert.Contains($"{currency.Get<float>("energy", 0).Value:0}x", labels);
        }

        [Fact]
        public void HoveringAResourceIconShowsItsPopUpAndLeavingHidesIt()
        {
            var window = OpenTechCard(BuildBurner());
            var icon = window.OutputResourceContainer.GetComponentsInChildren<UIResourceItemCellView>().Single();

            // Pointer enter and one step, after which the pop-up must show the resource's name and
            // description.
            icon.OnPointerEnter(new PointerEventData(EventSystem.current));
            EngineLoop.Step();

            var popUp = _uiService.Get<UIResourcePopUpWindow>();
            Assert.True(popUp.gameObject.activeSelf);
            Assert.Contains("Quicklime", Labels(popUp));
            Assert.Contains("Burnt limestone made in the burner from crushed limestone.", Labels(popUp));

            // Pointer exit hides the pop-up with no step in between.
            icon.OnPointerExit(new PointerEventData(EventSystem.current));
            Assert.False(popUp.gameObject.activeSelf);
        }

        [Fact]
        public void TheResourceTabListsItsItemsWithLiveCounts()
        {
            // Opens the resource tab from the HUD.
            _uiService.Get<UIGameHudWindow>().ButtonsProvider.GetButtonRect("resource_tab").GetComponent<Button>().onClick.Invoke();

            var items = _uiService.Get<UIResourceTabWindow>().ResourceTabItems;
            // Items follow the order of the ProductionResourceModels in the model storage.
            Assert.Equal(_game.Resolve<ModelService.IModelStorage>().GetAllItems<ProductionResourceModel>().Select(model => model.Id),
                items.Select(item => item.ResourceId));
            var limestone = items[0];
            Assert.Equal("Limestone", limestone.CaptionLabel.text);
            // The totals that ResourcesCountUpdateSystem gathers from the storages.
            var held = _game.Resolve<EntityStorage>().GetSingleByType<EntitiesList<ITrackingStorage>>()
                .Sum(storage => storage.GetContent().GetValueOrDefault("Limestone"));
            // Some limestone is held from the start, so the compared count is not zero.
            Assert.True(held > 0);
            Assert.Equal("x" + held, limestone.CountLabel.text);
        }

        [Fact]
        public void DemolishButtonSwitchesTheModeOnAndAClickClearsAConveyorCell()
        {
            var cell = new Vector2Int(25, 25);
            // A single belt cell at (25, 25).
            _commands.Get<ConstructTransporterCommand>().BuildOneCellTransporter(StructureKeys.ConveyorBelt, cell, CellSide.Forward);
            Assert.True(_scene.OccupiedCells.ContainsKey(cell));

            var window = _uiService.Get<UIDemolishWindow>();
            window.ButtonsProvider.GetButtonRect("demolish").GetComponent<Button>().onClick.Invoke();
            // Demolish mode raises UiClicksDisableFlag.
            Assert.True(_game.Resolve<IFlagsManager>().HasFlag<UiClicksDisableFlag>());

            // Clicks the world position of the belt's cell, with demolish mode on.
            Click(_commands.Get<DefineGridCoordinatesCommand>().GridToWorldPosition(_scene, cell, true));

            Assert.False(_scene.OccupiedCells.ContainsKey(cell));
        }

        [Fact]
        public void DemolishingAFastBeltRemovesItFromTheGameAndItsEnergyReturns()
        {
            var cell = new Vector2Int(25, 25);
            var entities = _game.Resolve<EntityStorage>();
            var energy = entities.GetSingleByType<SessionDataContainer>().Currency.Get<float>("energy");
            // One step before reading, so the energy value is settled.
            EngineLoop.Step();
            var before = energy.Value;
            _commands.Get<ConstructTransporterCommand>().BuildOneCellTransporter(StructureKeys.FastConveyorBelt, cell, CellSide.Forward);
            var belt = (ModularStructure)_scene.OccupiedCells[cell];
            EngineLoop.Step();
            // The fast belt costs 1 energy, which shows after a step.
            Assert.Equal(before - 1, energy.Value);

            _commands.Get<DemolishStructuresCommand>().ClearCell(cell);
            EngineLoop.Step();

            // The belt is gone from the scene entities and the structure list. Its Transform
            // compares equal to null once destroyed, and the energy is back.
            Assert.DoesNotContain(belt, entities.GetByType<SceneEntity>());
            Assert.DoesNotContain(belt, entities.GetSingleByType<EntitiesList<ModularStructure>>());
            Assert.True(belt.Transform == null);
            Assert.Equal(before, energy.Value);
        }

        [Fact]
        public void AnAppliedQuestCountsWhatTheStoragesHold()
        {
            var quest = ApplyQuest();
            BuildBurner();

            _commands.Get<ApplyRewardCommand>().AddResources("quicklime", 1);

            // The quest's count must show the 1 quicklime within 10 frames.
            Frames.Until(() => quest.ProgressCount["quicklime"] == 1, 10);
        }

        [Fact]
        public void AnAppliedQuestWhoseTimeRunsOutFailsAndStaysFailed()
        {
            var quest = ApplyQuest();
            // A one-minute end time, so the quest runs out within 120 frames.
            quest.EndTime.Value = TimeSpan.FromMinutes(1);

            Frames.Until(() => quest.Status.Value == QuestStatus.Failed, 120);
            // After it fails, 120 more frames must leave both the status and the end time
            // unchanged.
            var end = quest.EndTime.Value;
            for (var frame = 0; frame < 120; frame++)
                EngineLoop.Step();

            Assert.Equal((QuestStatus.Failed, end), (quest.Status.Value, quest.EndTime.Value));
        }

        [Fact]
        public void AQuestWhoseTimeRanOutWhileItsWindowWasClosedStaysCompleteOnceClaimed()
        {
            var quest = ApplyQuest();
            var hud = _uiService.Get<UIGameHudWindow>().ButtonsProvider;
            var questWindow = _uiService.Get<QuestWindow>().ButtonsProvider;
            // Closes the quest window before the time runs out.
            Press(questWindow, QuestWindow.CloseButtonKey);
            BuildBurner();
            quest.EndTime.Value = TimeSpan.FromMinutes(1);
            // A negative end time means the time has run out.
            Frames.Until(() => quest.EndTime.Value < TimeSpan.Zero, 120);
            // Adds exactly the amount the quest asks for, which brings it to Claim.
            _commands.Get<ApplyRewardCommand>().AddResources("quicklime", quest.ToCompleteValue["quicklime"]);
            Frames.Until(() => quest.Status.Value == QuestStatus.Claim, 10);

            // Reopens the window, claims, closes and reopens again. The quest must still be
            // Complete, not failed by the time that passed.
            Press(hud, UIGameHudWindow.QuestButtonKey);
            Press(questWindow, QuestWindow.ClaimButtonKey);
            Press(questWindow, QuestWindow.CloseButtonKey);
            Press(hud, UIGameHudWindow.QuestButtonKey);

            Assert.Equal(QuestStatus.Complete, quest.Status.Value);
        }

        [Fact]
        public void TheHudsQuestLabelCountsOnlyItsFirstResource()
        {
            // A quest of two resources: quicklime, then the crushed limestone that a crusher puts out.
            _game.Resolve<ModelService.IModelStorage>().GetItem<QuestModel>("produce_soda_tutorial_quest").TaskList["crushed_limestone"] = 5;
            // Applied after the model gained its second resource, so the quest has both.
            var quest = ApplyQuest();
            _commands.Get<CreateStructureCommand>().Execute(new CreateStructureCommand.StructureCreatingProtocol
            {
                ModelId = StructureKeys.LimestoneCrusher, InitialCellPos = new Vector2Int(9, 11), Orientation = CellSide.Forward, InstantConstruction = true
            });

            _commands.Get<ApplyRewardCommand>().AddResources("crushed_limestone", 2);
            Frames.Until(() => quest.ProgressCount["crushed_limestone"] == 2, 10);

            // The one label shows quicklime progress over 10 and leaves out the 2 crushed
            // limestone.
            Assert.Equal($"{quest.ProgressCount["quicklime"]}/10", Labels(_uiService.Get<UIGameHudActiveQuestWindow>()).Single());
        }

        [Fact]
        public void AMarkerAtItsMaxDistanceShrinksToItsMinSize()
        {
            // Sizes go from 200 down to 50 as the distance goes from 5 to 30.
            var settings = new MarkerResizeSettings
            {
                MinMarkerSize = new Vector2(50, 50), MaxMarkerSize = new Vector2(200, 200), MinMarkerDistance = 5, MaxMarkerDistance = 30
            };
            var camera = _game.Resolve<EntityStorage>().GetSingleByType<CameraEntity>().CameraPositionProperty.Value;

            // A sign 30 units ahead of the camera, which is the maximum distance.
            _commands.Get<ShowWorldSpaceUiMarkerCommand>().ShowSignAtPoint(camera + 30 * Vector3.forward, null, settings);

            var host = _uiService.Get<UIGameMarkersWindow>().Host;
            // One marker was added under the markers window's host.
            Assert.Equal(1, host.childCount);
            Assert.Equal(settings.MinMarkerSize, ((RectTransform)host.GetChild(0)).sizeDelta);
        }
    }
}
