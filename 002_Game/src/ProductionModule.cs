/*
 * Holds a structure's production state: the current recipe, the configured process settings, the
 * live situation values, the cycle and process timers, and a reactive processing flag. The flag
 * and both parameter objects are attached with AddTo to the module's LifecycleObject, so they are
 * disposed together with it.
 */
using UniRx;

namespace Game
{
    public class ProductionModule : StructureModuleBase
    {
        public readonly ProcessSettings ProcessSettings;
        public readonly ProcessSituationParameters SituationParameters;
        public float CycleTimeLeft;
        public float ProcessTimeLeft;

        private readonly BoolReactiveProperty _isProcessingProperty;

        public RecipeModel Recipe { get; private set; }

        public bool IsProcessing
        {
            get => _isProcessingProperty.Value;
            set => _isProcessingProperty.Value = value;
        }

        public IReadOnlyReactiveProperty<bool> IsProcessingProperty => _isProcessingProperty;


        public ProductionModule(ModularStructure structure) : base(structure)
        {
            _isProcessingProperty = new BoolReactiveProperty().AddTo(LifecycleObject);
            SituationParameters = new ProcessSituationParameters().AddTo(LifecycleObject);
            ProcessSettings = new ProcessSettings().AddTo(LifecycleObject);
        }

        public void SetRecipe(RecipeModel recipe) => Recipe = recipe;
    }
}
