/*
 * The four sides of a grid cell, used for structure orientation and port facing.
 */
namespace Game
{
  public enum CellSide
  {
    Forward,
    Right,
    Backward,
    Left
  }
}
