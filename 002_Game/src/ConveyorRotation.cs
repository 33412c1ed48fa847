/*
 * Byte-sized turn state of a conveyor piece, stored as 0, 1 or 2.
 */
namespace Game
{
  public enum ConveyorRotation : byte
  {
    NoRotation = 0,
    RotationLeft = 1,
    RotationRight = 2
  }
}
