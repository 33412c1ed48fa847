/*
 * Adds one LoadModelsCommand to the given queue for each model type, and the method itself loads
 * nothing. When it runs, each command reads the sheet named after its model type and registers one
 * model per row. For example, QuizModel reads the sheet "QuizModel" under the Id
 * "LoadQuizModelsCommand".
 */
using CommandService;
using Game.NpcModule;
using Game.QuestModule;
using Game.Units;

namespace Game
{
    /// <summary>
    /// Queues the loading of every config table into the model storage, one command per table.
    /// </summary>
    public static class ModelsLoader
    {
        /// <summary>
        /// GetAllCommandsCommand skips open generic commands, so these closed types are queued only
        /// here, and a model type left off this list gets no rows.
        /// </summary>
        public static void LoadModels(CommandQueue queue)
        {
            queue.AddCommand<LoadModelsCommand<StructureModel>>();
            queue.AddCommand<LoadModelsCommand<ModularStructureModel>>();
            queue.AddCommand<LoadModelsCommand<TransportingStructureModel>>();
            queue.AddCommand<LoadModelsCommand<ProductionModel>>();
            queue.AddCommand<LoadModelsCommand<RecipeModel>>();
            queue.AddCommand<LoadModelsCommand<ProductionResourceModel>>();
            queue.AddCommand<LoadModelsCommand<StructureStorageModel>>();
            queue.AddCommand<LoadModelsCommand<StructureLockMapModel>>();
            queue.AddCommand<LoadModelsCommand<QuestModel>>();
            queue.AddCommand<LoadModelsCommand<NpcModel>>();
            queue.AddCommand<LoadModelsCommand<UnitModel>>();
            queue.AddCommand<LoadModelsCommand<SessionCurrencyModel>>();
            queue.AddCommand<LoadModelsCommand<QuizModel>>();
        }
    }
}
