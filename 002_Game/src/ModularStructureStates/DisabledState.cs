/*
 * Implements the modular structure state contract with empty bodies, so every call on this state
 * does nothing at all.
 */
namespace Game.ModularStructureStates
{
    public class DisabledState : IModularStructureState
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
