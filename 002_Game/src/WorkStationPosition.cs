/*
 * Validity flag with the grid cell and facing side of a work station.
 */
using UnityEngine;

namespace Game
{
  public struct WorkStationPosition
  {
    public bool IsValid;
    public Vector2Int CellPosition;
    public Game.CellSide Orientation;
  }
}
