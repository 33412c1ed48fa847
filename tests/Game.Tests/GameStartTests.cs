using System.Linq;
using System.Reflection;
using CommandService;
using EntityService;
using Game;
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
            Assert.All(prebuilt, position => Assert.True(location.OccupatedCells.ContainsKey(position.GridPos)));
            Assert.NotNull(Object.FindObjectOfType<UIGameHudWindow>());
            Assert.NotNull(Object.FindObjectOfType<Tutorial.UITutorialStepWindow>());
            Assert.False(game.Resolve<IUIService>().Get<UIMainScreenWindow>().gameObject.activeSelf);
        }

        [Fact]
        public void TheTutorialPlayedFromPlayPassesItsPlacingStageOnceTheCrusherIsInItsSlot()
        {
            var game = StartedGame.Boot();
            game.Play();
            var ui = game.Resolve<IUIService>();
            var step = ui.Get<Tutorial.UITutorialStepWindow>();
            var localization = game.Resolve<ILocalization>();
            step.Button_Continue();
            step.Button_Continue();

            var tabs = ui.Get<UIBuildTabMenuWindow>();
            var gameplay = game.Resolve<EntityStorage>().GetSingleByType<GameplayEntity>();
            Click(tabs.CategoryContainer.GetChild(gameplay.BuildCategories.IndexOf("category_production")));
            var crusherName = localization.Get(LocalizationKeys.ToBuildingName("limestone_crusher"));
            Click(ui.Get<UIBuildTabItemsWindow>().CellsContainer.GetComponentsInChildren<UIBuildingCellView>()
                .Single(cell => cell.GetComponentsInChildren<TextMeshProUGUI>().Any(label => label.text == crusherName)));

            var slot = game.Resolve<IModelStorage>().GetItem<StructureLockMapModel>("limestone_crusher").FixedPositions[0];
            var location = game.Resolve<EntityStorage>().GetSingleByType<SceneLocationEntity>();
            var center = game.Resolve<ICommandStorage>().Get<DefineGridCoordinatesCommand>()
                .CalculateStructureViewCenter("limestone_crusher", slot.Orientation, location, slot.GridPos);
            Mouse.current.position = Camera.main.WorldToScreenPoint(center);
            EngineLoop.Step();
            Mouse.current.leftButton = true;
            EngineLoop.Step();
            Mouse.current.leftButton = false;
            EngineLoop.Step();
            Assert.Equal("limestone_crusher", location.OccupatedCells[slot.GridPos].ModelId);

            // The player follows the hand, which the tutorial moves a few frames after each button shows.
            EngineLoop.Step(10);
            Click(Object.FindObjectsOfType<UIUrgentView>().Single());
            EngineLoop.Step(10);
            // The hand points at the first free worker's card.
            var worker = game.Resolve<EntityStorage>().GetSingleByType<WorkShiftEntity>().GetFreeUnits()[0];
            Click(Object.FindObjectsOfType<UIUnitButton>()
                .Single(button => Labels(button).Contains(worker.Stats.Get<string>(UnitEntity.NameKey).Value)));
            Frames.Until(() => Labels(step).Contains(localization.Get("tutorial_building_construction_3")));
            step.Button_Continue();
            Frames.Until(() => Labels(step).Contains(localization.Get("tutorial_conveyor_advice_1")));
        }

        private static string[] Labels(Component view) =>
            view.GetComponentsInChildren<TMP_Text>().Select(label => label.text).ToArray();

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
    }
}
