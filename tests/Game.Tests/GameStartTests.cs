using System.Linq;
using System.Reflection;
using CommandService;
using EntityService;
using Game;
using ModelService;
using UnityEngine;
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
