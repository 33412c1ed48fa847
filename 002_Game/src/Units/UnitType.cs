/*
 * Unit kinds Robot and Bear, matching the two development spawn hotkeys.
 */
namespace Game.Units
{
  public enum UnitType
  {
    Robot,
    Bear
  }
}
