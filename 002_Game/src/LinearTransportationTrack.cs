/*
 * Maps a fraction of a straight belt to a world point by linear interpolation between its two
 * ends.
 */
using UnityEngine;

namespace Game
{
    public struct LinearTransportationTrack : ITransportationTrack
    {
        public Vector3 StartPos;
        public Vector3 EndPos;

        public Vector3 GetWorldPosition(float trackPercent) => Vector3.Lerp(StartPos, EndPos, trackPercent);
    }
}
