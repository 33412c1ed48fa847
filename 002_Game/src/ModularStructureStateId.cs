/*
 * Lifecycle state ids for a modular structure, with Disabled as 0.
 */
namespace Game
{
  public enum ModularStructureStateId
  {
    Disabled = 0,
    Constructing,
    Active,
    StoppedByAccident,
    Repairing,
    Idle
  }
}
