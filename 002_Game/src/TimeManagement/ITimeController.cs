/*
 * Entity that can set the time speed back to normal.
 */
using EntityService;

namespace Game.TimeManagement
{
  public interface ITimeController : IEntity
  {
    public void SetNormalTimeSpeed();
  }
}
