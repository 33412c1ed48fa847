/*
 * Message carrying a structure entity and its new state id.
 */
namespace Game.Systems
{
  public struct StructureStateChangedMessage
  {
    public StructureEntity StructureEntity;
    public ModularStructureStateId StructureStateId;
  }
}
