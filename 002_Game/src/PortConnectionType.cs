/*
 * Port direction stored as an int: In, Out or InOut.
 */
namespace Game
{
  public enum PortConnectionType : int
  {
    In,
    Out,
    InOut
  }
}
