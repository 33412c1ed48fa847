/*
 * Message carrying the structure entity to be demolished.
 */
namespace Game
{
  public struct DemolishStructureMessage
  {
    public StructureEntity StructureEntity;
  }
}
