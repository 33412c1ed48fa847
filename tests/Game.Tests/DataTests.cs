/*
 * Checks the startup data steps against the shipped tables: the model commands fill the model
 * storage, localization resolves English text and falls back to the key, and a booted game reaches
 * its registered commands by type and runs one by Id. The constructor rebuilds the engine loop and
 * a container bound like the game's. Run drives a queue to completion by pumping frames.
 */
using System.Linq;
using CommandService;
using EntityService;
using GoogleSheetService;
using LocalizationService;
using ModelService;
using Services;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>The startup steps that read the shipped tables: models, localization and the command registry.</summary>
    public class DataTests
    {
        /// <summary>
        /// xUnit constructs this class anew for each test, so every test gets its own container.
        /// </summary>
        private readonly DiContainer _container;

        public DataTests()
        {
            EngineLoop.Reset();
            EngineLoop.Start();
            _container = new DiContainer();
            // As AppInstaller binds them.
            _container.Bind<IModelStorage>().To<ModelStorage>().AsSingle();
            _container.Bind<ICommandStorage>().To<CommandStorage>().AsSingle();
            _container.Bind<IFlagsManager>().To<FlagsManager>().AsSingle();
            _container.Bind<EntityStorage>().AsSingle();
            GoogleSheetServiceInstaller.Install(_container);
            LocalizationInstaller.Install(_container);
        }

        private void Run(CommandQueue queue)
        {
            // The handler is subscribed before StartExecute, so a queue that finishes inside that
            // call still sets the flag.
            var done = false;
            queue.AllCommandsDone += (_, _) => done = true;
            queue.StartExecute();
            Frames.Until(() => done);
        }

        [Fact]
        public void ModelStepFillsTheModelStorageFromTheShippedTables()
        {
            var queue = _container.Instantiate<CommandQueue>();
            ModelsLoader.LoadModels(queue);
            Run(queue);

            // The models are read only after Run has pumped frames until the queue reported done.
            var models = _container.Resolve<IModelStorage>();
            var crusher = models.GetItem<StructureModel>(StructureKeys.LimestoneCrusher);
            Assert.Equal(new Vector2Int(3, 3), crusher.Size);
            Assert.Equal(BuildingCategoryKeys.Production, crusher.Category);

            var calcination = models.GetItem<RecipeModel>(RecipeKeys.CalcinationRecipeKey);
            // One tuple compares the type and volume of the input, and Single fails if the recipe
            // has anything other than exactly one input.
            Assert.Equal(("crushed_limestone", 2), (calcination.InputResources.Single().Type, calcination.InputResources.Single().Volume));
            Assert.Equal("quicklime", calcination.OutputResources.Single().Type);
            Assert.Equal(new[] { ProcessParameter.Temperature, ProcessParameter.Pressure }, calcination.Conditions.Select(condition => condition.Parameter));

            var storageSlot = models.GetItem<StructureLockMapModel>(StructureKeys.LimestoneStorage).FixedPositions.Single();
            Assert.Equal((new Vector2Int(10, 5), CellSide.Forward, true), (storageSlot.GridPos, storageSlot.Orientation, storageSlot.IsPrebuilded));

            // This 1000 is the value the registry test later reads back, as a float, from the
            // session currency.
            Assert.Equal(1000, models.GetSingle<SessionCurrencyModel>().EnergyHoney);
        }

        [Fact]
        public void LocalizationGivesTheEnglishTextAndAMissingKeyItself()
        {
            var localization = _container.Resolve<ILocalization>();
            localization.SetLanguage(Language.English);

            Assert.Equal("Conveyor belt", localization.Get(LocalizationKeys.ToBuildingName(StructureKeys.ConveyorBelt)));
            Assert.Equal("no_such_key", localization.Get("no_such_key"));
        }

        [Fact]
        public void RegistryRunsBeforeTheModelsAndItsCommandsStillSeeThem()
        {
            // This test boots a whole game instead of using this class's container, so the
            // commands come from the game's own registry.
            var game = StartedGame.Boot();

            var commands = game.Resolve<ICommandStorage>();
            Assert.NotNull(commands.Get<LaunchCommand>());
            var buildable = commands.Get<FormBuildableStructuresListCommand>().Execute();
            Assert.Contains(buildable, info => info.ModelId == StructureKeys.LimestoneBurner && info.CategoryId == BuildingCategoryKeys.Production);

            // The command is run by its string Id, and its result is awaited through frames before
            // the session entity is read.
            Frames.Await(commands.Execute("InitSessionDataCommand"));
            var session = game.Resolve<EntityStorage>().GetSingleByType<SessionDataContainer>();
            Assert.Equal(1000f, session.Currency.Get<float>(SessionDataKeys.EnergyHoney).Value);
        }
    }
}
