/*
 * A structure paired with an integer start time and duration.
 */
namespace Game.Systems
{
  public struct WorkData
  {
    public StructureEntity StructureEntity;
    public int StartTime;
    public int Duration;
  }
}
