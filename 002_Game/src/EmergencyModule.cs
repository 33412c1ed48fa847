/*
 * Holds a structure's breakdown state and repair timer. TimeLeft is 0 while the structure is
 * intact; SetBroken sets it to the full repair time, and SetUnbroken returns it to 0.
 */
namespace Game
{
    public class EmergencyModule : StructureModuleBase, IUnitInteractionModule
    {
        public float TotalTime { get; set; }
        public float TimeLeft { get; set; }
        public bool IsBroken { get; set; }
        public EmergencyModule(float repairTime, ModularStructure structure) : base(structure)
        {
            TimeLeft = 0;
            TotalTime = repairTime;
        }

        public void SetBroken()
        {
            IsBroken = true;
            TimeLeft = TotalTime;
        }

        public void SetUnbroken()
        {
            TimeLeft = 0;
            IsBroken = false;
        }
    }
}
