/*
 * Unit activity kinds: work, lunch, construction, repair or idle.
 */
namespace Game.Systems
{
  public enum UnitActionType
  {
    Work,
    Lunch,
    Construction,
    Repair,
    Idle
  }
}
