/*
 * Implements the modular structure state contract with empty bodies, so assigning, entering,
 * updating, exiting or disposing this state changes nothing.
 */
namespace Game.ModularStructureStates
{
    public class AccidentStopState : IModularStructureState
    {
        public void AssignStructure(ModularStructure structure)
        {
        }

        public void Update(float deltaTime)
        {
        }

        public void Enter()
        {
        }

        public void Exit()
        {
        }

        public void Dispose()
        {
            
        }
    }
}
