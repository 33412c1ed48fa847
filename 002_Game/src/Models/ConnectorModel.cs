/*
 * Connector definition: cell offset on the building, allowed flow type and facing direction
 * vector.
 */
using UnityEngine;

namespace Game.Models
{
  public struct ConnectorModel
  {
    public Vector2Int PositionOnBuilding;
    public ConnectorInOutType ConnectorInOutType;
    public Vector2Int Direction;
  }
}
