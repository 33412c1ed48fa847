/*
 * Message naming the unit whose scheduled work should stop.
 */
using Game.Units;

namespace Game.Systems
{
  public struct StopScheduleWork
  {
    public UnitEntity UnitEntity;
  }
}
