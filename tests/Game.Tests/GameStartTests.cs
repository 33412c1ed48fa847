using System.Linq;
using EntityService;
using Game;
using ModelService;
using UIService;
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
            Assert.False(game.Resolve<IUIService>().Get<UIMainScreenWindow>().gameObject.activeSelf);
        }
    }
}
