/*
 * Contract for a disposable grid occupant: footprint size, origin cell, orientation, model id and
 * whether it can be destroyed.
 */
using System;
using UnityEngine;

namespace Game
{
  public interface ICellOccupant : IDisposable
  {
    public Vector2Int Size
    {
      get;
    }
    bool CanBeDestroyed
    {
      get;
    }
    string ModelId
    {
      get;
    }
    Vector2Int ZeroCellPos
    {
      get;
    }
    Game.CellSide Orientation
    {
      get;
    }
  }
}
