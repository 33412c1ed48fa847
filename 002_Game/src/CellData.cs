/*
 * One grid cell's integer grid position, world position and whether building there is allowed.
 */
using UnityEngine;

namespace Game
{
  public struct CellData
  {
    public Vector2Int GridPos;
    public Vector3 WorldPos;
    public bool IsBuildingAvailable;
  }
}
