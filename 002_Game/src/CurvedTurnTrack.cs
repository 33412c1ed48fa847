/*
 * Maps a fraction of a turning belt to a world point on a quadratic Bézier curve with CircleCenter
 * as its control point; at 0.5 the point is a quarter of each end plus half the center.
 */
using UnityEngine;

namespace Game
{
    public struct CurvedTurnTrack : ITransportationTrack
    {
        public Vector3 StartPos;
        public Vector3 EndPos;
        public Vector3 CircleCenter;

        public Vector3 GetWorldPosition(float trackPercent)
        {
            Vector3 p1 = Vector3.Lerp(StartPos, CircleCenter, trackPercent);
            Vector3 p2 = Vector3.Lerp(CircleCenter, EndPos, trackPercent);
            return Vector3.Lerp(p1, p2, trackPercent);
        }
    }
}
