/*
 * Maps a progress value along the track to a world-space position.
 */
using UnityEngine;

namespace Game
{
  public interface ITransportationTrack
  {
    Vector3 GetWorldPosition(float trackPercent);
  }
}
