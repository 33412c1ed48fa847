/*
 * A structure state in which every member does nothing, so a state machine holding it stays idle
 * on enter, update, exit and dispose.
 */
using System;
using Game.ModularStructureStates;

namespace Game
{
    public class BlankState : IModularStructureState, IDisposable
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
