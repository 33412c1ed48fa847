/*
 * Grid cell, facing side and prebuilt flag for a structure placed at a fixed spot.
 */
using UnityEngine;

namespace Game
{
  public struct FixedStructurePosition
  {
    public Vector2Int GridPos;
    public Game.CellSide Orientation;
    public bool IsPrebuilded;
  }
}
