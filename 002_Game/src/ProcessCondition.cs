/*
 * A process parameter paired with a minimum and a maximum value.
 */
namespace Game
{
  public struct ProcessCondition
  {
    public ProcessParameter Parameter;
    public float MinValue;
    public float MaxValue;
  }
}
