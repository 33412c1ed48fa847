/*
 * Obsolete item model that ignores any external data and fills in fixed defaults: a 2x2 footprint,
 * processing time 1 and two connectors.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Models
{
  [System.Obsolete]
  public struct StructureSettingsModel : ModelService.IItemModel
  {
    public readonly Vector2Int Size;

    public readonly float ProcessingTime;
    public readonly List<ConnectorModel> ConnectorModels;
    private readonly string _id;
    public readonly string Id => _id;

    /// <summary>
    /// The id defaults to an empty string, and every other field gets the same value whatever the
    /// id is.
    /// </summary>
    public StructureSettingsModel(string id = "")
    {
      _id = id;
      Size = new Vector2Int(2, 2);
      ProcessingTime = 1f;
      // Both connectors allow Everyone: one at cell (0,0) facing down and one at (0,1) facing up.
      ConnectorModels = new List<ConnectorModel>{new ConnectorModel { ConnectorInOutType = ConnectorInOutType.Everyone, PositionOnBuilding = new Vector2Int(0,0), Direction = Vector2Int.down},
        new ConnectorModel { ConnectorInOutType = ConnectorInOutType.Everyone, PositionOnBuilding = new Vector2Int(0,1), Direction = Vector2Int.up}};
    }
  }
}
