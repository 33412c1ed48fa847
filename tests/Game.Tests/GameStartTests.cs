using System.Linq;
using System.Reflection;
using CommandService;
using EntityService;
using Game;
using Game.QuestModule;
using Game.Systems;
using Game.Structures.UI;
using Game.Units;
using Game.WorkShift;
using LocalizationService;
using ModelService;
using TMPro;
using UIService;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class GameStartTests
    {
        [Fact]
        public void StartReachesTheMainScreenWithTheModelsLoaded()
        {
            var game = StartedGame.Boot();

            Assert.NotNull(Object.FindObjectOfType<UIMainScreenWindow>());
            Assert.Null(GameObject.FindGameObjectWithTag("UILoaderWindow"));
            var models = game.Resolve<IModelStorage>();
            Assert.True(models.HasKey<StructureModel>("limestone_crusher"));
            Assert.NotEmpty(models.GetAllItems<StructureLockMapModel>());
        }

        [Fact]
        public void PlayEntersGameplayWithThePrebuiltStructuresOnTheirCells()
        {
            var game = StartedGame.Boot();

            game.Play();

            var location = game.Resolve<EntityStorage>().GetSingleByType<SceneLocationEntity>();
            var prebuilt = game.Resolve<IModelStorage>().GetAllItems<StructureLockMapModel>()
                .SelectMany(model => model.FixedPositions.Where(position => position.IsPrebuilded)).ToList();
            Assert.NotEmpty(prebuilt);
            Assert.All(prebuilt, position => Assert.True(location.OccupiedCells.ContainsKey(position.GridPos)));
            Assert.NotNull(Object.FindObjectOfType<UIGameHudWindow>());
            Assert.NotNull(Object.FindObjectOfType<Tutorial.UITutorialStepWindow>());
            Assert.False(game.Resolve<IUIService>().Get<UIMainScreenWindow>().gameObject.activeSelf);
        }

        [Fact]
        public void TheTutorialPlayedFromPlayPassesItsPlacingStageOnceTheCrusherIsInItsSlot()
        {
            PlayTheTutorialToItsConveyorStage(StartedGame.Boot());
        }

        [Fact]
        public void TheTutorialPlayedFromPlayReachesItsQuestsClaimOnceTheLineHasProduced()
        {
            var game = StartedGame.Boot();
            var step = PlayTheTutorialToItsConveyorStage(game);
            var ui = game.Resolve<IUIService>();
            var entities = game.Resolve<EntityStorage>();
            var shifts = entities.GetSingleByType<WorkShiftEntity>();
            var localization = game.Resolve<ILocalization>();
            void Until(string text, int frames = 600) => Frames.Until(() => Labels(step).Contains(localization.Get(text)), frames);
            void Fast() => Press(ui.Get<UIGameHudWindow>().ButtonsProvider, "acceleration");
            UnitEntity Idle() => shifts.GetCurrentUnits().First(unit => !entities.GetSingleByType<UrgentWorkEntity>().WorkingUnits.ContainsValue(unit));

            // Stage 4: a belt dragged between the cells the stage highlights by the storage's output and the crusher's input.
            var crusherButton = Object.FindObjectsOfType<UIUrgentView>().Single();
            var ports = Object.FindObjectsOfType<ZoneHighlightCellView>()
                .ToDictionary(cell => cell.GetComponentInChildren<Renderer>().sharedMaterial.name, cell => cell.transform.position);
            step.Button_Continue();
            SelectToBuild(game, "conveyor_belt");
            Until("tutorial_conveyor_advice_3");
            Drag(ports["sending_port_highlight_material"], ports["receiving_port_highlight_material"]);
            Until("tutorial_conveyor_advice_4");
            // The worker who is not at the crusher goes to the line, then the quiz is answered.
            SendWorker(Object.FindObjectsOfType<UIUrgentView>().Single(view => view != crusherButton), Idle());
            Frames.Until(() => Object.FindObjectOfType<Tutorial.UIQuizWindow>() != null);
            // The stage's last advice waits for the quiz.
            EngineLoop.Step(10);
            Assert.Contains(localization.Get("tutorial_conveyor_advice_5"), Labels(step));
            Press(ui.Get<Tutorial.UIQuizWindow>().ButtonsProvider, game.Resolve<IModelStorage>().GetSingle<QuizModel>().CorrectAnswer.ToString());
            Fast();
            Until("tutorial_conveyor_advice_6", 2000);
            step.Button_Continue();

            // Stage 5: the buyer's quest, opened from the HUD's quest button and accepted.
            Until("accept_quest_tutorial");
            Press(ui.Get<UIGameHudWindow>().ButtonsProvider, UIGameHudWindow.QuestButtonKey);
            EngineLoop.Step(10);
            var questName = game.Resolve<IModelStorage>().GetItem<QuestModel>("produce_soda_tutorial_quest").Name;
            Click(Object.FindObjectsOfType<QuestButtonView>().Single(button => Labels(button).Contains(questName)));
            EngineLoop.Step(10);
            Press(ui.Get<QuestWindow>().ButtonsProvider, QuestWindow.ApplyButtonKey);
            Until("accept_quest_tutorial_2");
            step.Button_Continue();

            // Stage 6, once the crusher is built at the HUD's fast speed: the first worker's shift gets the crusher.
            Fast();
            Until("workshift_tutorial_advice_1", 2000);
            AddToShift(game, shifts.GetCurrentSchedule().Keys.First(), "limestone_crusher");
            Until("workshift_tutorial_advice_2");
            step.Button_Continue();

            // Stage 7: the burner in its slot and a belt from the crusher's output to its input, each built by an idle worker.
            var burnerName = localization.Get(LocalizationKeys.ToBuildingName("limestone_burner"));
            Frames.Until(() => Labels(step).Contains(localization.Get("tutorial_build_second_installation").Replace("{installation_name}", burnerName)));
            step.Button_Continue();
            // The camera has eased over to the burner's slot, which is near the screen's centre.
            EngineLoop.Step(60);
            var slot = game.Resolve<IModelStorage>().GetItem<StructureLockMapModel>("limestone_burner").FixedPositions[0];
            var onScreen = Camera.main.WorldToScreenPoint(game.Resolve<ICommandStorage>().Get<DefineGridCoordinatesCommand>()
                .CalculateStructureViewCenter("limestone_burner", slot.Orientation, entities.GetSingleByType<SceneLocationEntity>(), slot.GridPos));
            Assert.InRange(onScreen.x, Screen.width * 0.4f, Screen.width * 0.6f);
            Assert.InRange(onScreen.y, Screen.height * 0.4f, Screen.height * 0.6f);
            var buttons = Object.FindObjectsOfType<UIUrgentView>();
            var burner = PlaceInSlot(game, "limestone_burner");
            SendWorker(Object.FindObjectsOfType<UIUrgentView>().Single(view => !buttons.Contains(view)), Idle());
            buttons = Object.FindObjectsOfType<UIUrgentView>();
            SelectToBuild(game, "conveyor_belt");
            var grid = game.Resolve<ICommandStorage>().Get<DefineGridCoordinatesCommand>();
            Vector3 Outside(Vector2Int port, CellSide side) => grid.GridToWorldPosition(port + side.ToVector2Int(), true);
            var crusher = entities.GetSingleByType<EntitiesList<TransportingStructure>>().Single(structure => structure.ModelId == "limestone_crusher");
            Drag(Outside(crusher.OutputPorts[0].WorldGridPos, crusher.OutputPorts[0].CellSide),
                Outside(burner.InputPorts[0].WorldGridPos, burner.InputPorts[0].CellSide));
            // A right click leaves building.
            Mouse.current.rightButton = true;
            EngineLoop.Step();
            Mouse.current.rightButton = false;
            EngineLoop.Step();
            SendWorker(Object.FindObjectsOfType<UIUrgentView>().Single(view => !buttons.Contains(view)), Idle());
            Fast();

            // Stage 8: the burner's tech card, its sliders at three quarters.
            Until("techcard_control_tutorial_advice_1", 2000);
            SetSliders(ui, burner, 0.75f);
            Until("techcard_control_tutorial_advice_2");
            step.Button_Continue();

            // Stage 9: the forced breakdown, repaired by the worker the hand points at.
            Until("repair_tutorial_text_1");
            SendWorker(Object.FindObjectsOfType<UIUrgentView>().Single(), shifts.GetFreeUnits()[0]);
            Fast();
            Until("repair_tutorial_text_2", 2000);
            step.Button_Continue();

            // Stage 10: the hand leads the sliders to their middles; the burner runs best back at three quarters, and its
            // values follow the sliders while a worker tends it, so the free worker's shift gets it.
            Until("techcard_balance_tutorial_advice_1");
            SetSliders(ui, burner, 0.5f, 0.75f);
            AddToShift(game, shifts.GetFreeUnits()[0], "limestone_burner");
            Fast();
            Until("techcard_balance_tutorial_advice_2", 2000);
            step.Button_Continue();

            // Stages 11 and 12: three closing texts, then the line runs until the order is made.
            foreach (var text in new[] { "pre_final_tutorial_text_1", "pre_final_tutorial_text_2", "pre_final_tutorial_text_3" })
            {
                Until(text);
                step.Button_Continue();
            }
            Fast();
            Until("final_tutorial_text_1", 40000);
            Assert.Equal(QuestStatus.Claim, entities.GetSingleByType<QuestSystemEntity>().ActiveQuests.Keys.Single(quest => quest.Id == "produce_soda_tutorial_quest").Status.Value);
        }

        /// <summary>Plays the tutorial's first three stages as a player would, up to the conveyor stage's first advice.</summary>
        private static Tutorial.UITutorialStepWindow PlayTheTutorialToItsConveyorStage(StartedGame game)
        {
            game.Play();
            var step = game.Resolve<IUIService>().Get<Tutorial.UITutorialStepWindow>();
            var localization = game.Resolve<ILocalization>();
            step.Button_Continue();
            step.Button_Continue();
            PlaceInSlot(game, "limestone_crusher");
            // The hand points at the first free worker's card.
            SendWorker(Object.FindObjectsOfType<UIUrgentView>().Single(), game.Resolve<EntityStorage>().GetSingleByType<WorkShiftEntity>().GetFreeUnits()[0]);
            Frames.Until(() => Labels(step).Contains(localization.Get("tutorial_building_construction_3")));
            step.Button_Continue();
            Frames.Until(() => Labels(step).Contains(localization.Get("tutorial_conveyor_advice_1")));
            return step;
        }

        /// <summary>Clicks the structure's category in the build tab, then its cell.</summary>
        private static void SelectToBuild(StartedGame game, string structureId)
        {
            var ui = game.Resolve<IUIService>();
            var category = game.Resolve<IModelStorage>().GetItem<StructureModel>(structureId).Category;
            var gameplay = game.Resolve<EntityStorage>().GetSingleByType<GameplayEntity>();
            Click(ui.Get<UIBuildTabMenuWindow>().CategoryContainer.GetChild(gameplay.BuildCategories.IndexOf(category)));
            var name = game.Resolve<ILocalization>().Get(LocalizationKeys.ToBuildingName(structureId));
            Click(ui.Get<UIBuildTabItemsWindow>().CellsContainer.GetComponentsInChildren<UIBuildingCellView>()
                .Single(cell => cell.GetComponentsInChildren<TextMeshProUGUI>().Any(label => label.text == name)));
        }

        /// <summary>Picks the structure in the build tab and clicks the centre of its first slot in the lock map.</summary>
        private static ModularStructure PlaceInSlot(StartedGame game, string structureId)
        {
            SelectToBuild(game, structureId);
            var slot = game.Resolve<IModelStorage>().GetItem<StructureLockMapModel>(structureId).FixedPositions[0];
            var location = game.Resolve<EntityStorage>().GetSingleByType<SceneLocationEntity>();
            ClickAt(game.Resolve<ICommandStorage>().Get<DefineGridCoordinatesCommand>()
                .CalculateStructureViewCenter(structureId, slot.Orientation, location, slot.GridPos));
            Assert.Equal(structureId, location.OccupiedCells[slot.GridPos].ModelId);
            return (ModularStructure)location.OccupiedCells[slot.GridPos];
        }

        /// <summary>
        /// Clicks the urgent button, then the worker's card that it opens, following the hand, which the tutorial moves a
        /// few frames after each button shows.
        /// </summary>
        private static void SendWorker(UIUrgentView button, UnitEntity worker)
        {
            EngineLoop.Step(10);
            Click(button);
            EngineLoop.Step(10);
            Click(Object.FindObjectsOfType<UIUnitButton>().Single(card => Labels(card).Contains(worker.Stats.Get<string>(UnitEntity.NameKey).Value)));
        }

        /// <summary>A left click at the screen point of a world position.</summary>
        private static void ClickAt(Vector3 world) => Drag(world, world);

        /// <summary>The left button pressed at the screen point of one world position and released at another's.</summary>
        private static void Drag(Vector3 from, Vector3 to)
        {
            Mouse.current.position = Camera.main.WorldToScreenPoint(from);
            EngineLoop.Step();
            Mouse.current.leftButton = true;
            EngineLoop.Step();
            Mouse.current.position = Camera.main.WorldToScreenPoint(to);
            EngineLoop.Step();
            Mouse.current.leftButton = false;
            EngineLoop.Step();
        }

        private static string[] Labels(Component view) =>
            view.GetComponentsInChildren<TMP_Text>().Select(label => label.text).ToArray();

        private static void Press(Game.UI.IButtonsProvider buttons, string key)
        {
            Assert.True(buttons.GetButtonRect(key).gameObject.activeInHierarchy);
            buttons.GetButtonRect(key).GetComponent<Button>().onClick.Invoke();
            EngineLoop.Step();
        }

        /// <summary>Clicks the structure to open its tech card and moves all its sliders to each value in turn.</summary>
        private static void SetSliders(IUIService ui, ModularStructure structure, params float[] values)
        {
            // The camera eases over to the structure first.
            EngineLoop.Step(60);
            ClickAt(structure.StructureView.Transform.position);
            foreach (var value in values)
                foreach (var slider in ui.Get<UITechCardWindow>().ParametersZone.GetComponentsInChildren<UITechCardSettingParamCellView>())
                {
                    slider.GetSettedValueSlider().value = value;
                    EngineLoop.Step(10);
                }
        }

        /// <summary>Opens the work shifts from the HUD and adds the structure to the worker's shift.</summary>
        private static void AddToShift(StartedGame game, UnitEntity worker, string structureId)
        {
            Click(game.Resolve<IUIService>().Get<UIWorkShiftButtonWindow>());
            EngineLoop.Step(10);
            Click(Object.FindObjectsOfType<UIScheduleUnitInfo>().Single(row => Labels(row).Contains(worker.Stats.Get<string>(UnitEntity.NameKey).Value)).AddButtonRect);
            EngineLoop.Step(10);
            var name = game.Resolve<ILocalization>().Get(LocalizationKeys.ToBuildingName(structureId));
            Click(Object.FindObjectsOfType<UIScheduleStructureInfo>().First(view => Labels(view).Contains(name)));
        }

        private static void Click(Component view)
        {
            view.GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.Step();
        }

        [Fact]
        public void ASkipTutorialSetterInTheSceneStartsGameplayWithoutTheTutorial()
        {
            var game = StartedGame.Boot(() => typeof(DevelopUtils.Dev_DevelopFlagsSetter).GetField("skipTutorial", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(new GameObject("DevelopFlags").AddComponent<DevelopUtils.Dev_DevelopFlagsSetter>(), true));

            game.Play();

            Assert.NotNull(Object.FindObjectOfType<UIGameHudWindow>());
            Assert.Null(Object.FindObjectOfType<Tutorial.UITutorialStepWindow>());
        }

        [Fact]
        public void ASceneObjectIsInjectedWithTheGamesEntityStorage()
        {
            Dev_CreateUnit createUnit = null;
            var game = StartedGame.Boot(() => createUnit = new GameObject("DevCreateUnit").AddComponent<Dev_CreateUnit>());

            Assert.Same(game.Resolve<EntityStorage>(), typeof(Dev_CreateUnit).GetField("_entityStorage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(createUnit));
        }

        [Fact]
        public void TheTutorialsSecondStagePointsAtTheProductionTab()
        {
            var game = StartedGame.Boot();
            game.Play();
            Object.FindObjectOfType<Tutorial.UITutorialStepWindow>().Button_Continue();
            Object.FindObjectOfType<Tutorial.UITutorialStepWindow>().Button_Continue();

            Frames.Until(() => Object.FindObjectOfType<Tutorial.UITutorialHandWindow>() != null);
            var hand = Object.FindObjectOfType<Tutorial.UITutorialHandWindow>().GetComponentsInChildren<RectTransform>().Single(part => part.name == "handTransform");
            var tab = game.Resolve<ICommandStorage>().Get<GetUiElementProviderCommand>()
                .GetRectProvider(UIProviderKeys.ToCategoryButtonProviderKey("category_production")).GetRect();
            Assert.Equal((Vector3)(tab.position + tab.height * 0.25f * Vector2.down), hand.position);
        }

        [Fact]
        public void ATutorialStageReachedWhileTheSettingsPauseTheGameStartsOnceTheyClose()
        {
            var game = StartedGame.Boot();
            game.Play();
            var ui = game.Resolve<IUIService>();
            var step = ui.Get<Tutorial.UITutorialStepWindow>();
            step.Button_Continue();
            step.Button_Continue();
            Frames.Until(() => Object.FindObjectOfType<Tutorial.UITutorialHandWindow>() != null);

            Press(ui.Get<UIGameHudWindow>().ButtonsProvider, "settings");
            SelectToBuild(game, "limestone_crusher");
            EngineLoop.Step(10);
            Assert.False(step.gameObject.activeSelf);
            Assert.Equal(0, Time.timeScale);
            Press(ui.Get<UIHudSettingsWindow>().ButtonsProvider, "close");
            Frames.Until(() => Labels(step).Contains(game.Resolve<ILocalization>().Get("tutorial_building_construction")));
        }
    }
}
