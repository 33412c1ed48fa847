/*
 * Minimum and maximum marker sizes with minimum and maximum distances.
 */
using UnityEngine;

namespace Game.UI
{
  public struct MarkerResizeSettings
  {
    public Vector2 MaxMarkerSize;
    public Vector2 MinMarkerSize;
    public float MaxMarkerDistance;
    public float MinMarkerDistance;
  }
}
