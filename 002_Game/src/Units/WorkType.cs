/*
 * Kind of work a unit does: regular work, construction or repair.
 */
namespace Game.Units
{
  public enum WorkType
  {
    Work,
    Construction,
    Repair
  }
}
