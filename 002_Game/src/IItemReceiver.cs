/*
 * Accepts transported items, optionally from a start position, and reports an overlay limit and
 * whether it is an end point.
 */
using UnityEngine;

namespace Game
{
  public interface IItemReceiver
  {
    float MaxOverlayPosition
    {
      get;
    }
    
    bool TryAddItem(TransportingResourceEntity item, float initPos = 0);
    bool IsEndPoint
    {
      get;
    }
  }
}
