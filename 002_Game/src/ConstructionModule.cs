/*
 * Holds a structure's construction timer. TimeLeft and TotalTime both start at the given time,
 * IsConstructed starts false, and StartConstruction is a signal that carries no value.
 */
using UniRx;

namespace Game
{
    public class ConstructionModule : StructureModuleBase, IUnitInteractionModule
    {
        public readonly ReactiveCommand StartConstruction = new ReactiveCommand();

        public float TotalTime { get; set; }
        public float TimeLeft { get; set; }
        public bool IsConstructed { get; set; }

        public ConstructionModule(float timeLeft, ModularStructure structure) : base(structure)
        {
            TimeLeft = timeLeft;
            TotalTime = timeLeft;
        }
    }
}
