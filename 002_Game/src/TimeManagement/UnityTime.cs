/*
 * Forwards each ITime call straight to Unity's static Time class, so consumers can depend on ITime
 * instead.
 */
using UnityEngine;

namespace Game.TimeManagement
{
    public class UnityTime : ITime
    {
        public float DeltaTime() => Time.deltaTime;

        public float FixedDeltaTime() => Time.fixedDeltaTime;

        public float TimeScale() => Time.timeScale;

        public void SetTimeScale(float scale) => Time.timeScale = scale;

        public float GetTime() => Time.time;
    }
}
