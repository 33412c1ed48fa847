/*
 * Process parameter kinds, with Undefined as the zero default.
 */
namespace Game
{
  public enum ProcessParameter
  {
    Undefined,
    Temperature,
    Pressure,
    Saturation,
    Electricity
  }
}
