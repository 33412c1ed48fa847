/*
 * Disposable structure state with hooks to bind a structure, enter, update and exit.
 */
using System;

namespace Game.ModularStructureStates
{
  public interface IModularStructureState : IDisposable
  {
    void AssignStructure(ModularStructure structure);
    void Update(float deltaTime);
    void Enter();
    void Exit();
  }
}
