/*
 * Keeps a reactive current value for each process parameter and scores how close a value sits to
 * an ideal within a range. The indexer creates a property holding 0 on first access, so callers
 * can subscribe before any value is set.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Game
{
    public class ProcessSituationParameters : IDisposable
    {
        public readonly Dictionary<ProcessParameter, ReactiveProperty<float>> 
            Parameters = new Dictionary<ProcessParameter, ReactiveProperty<float>>();

        public float ResultingReactionTime ;

        public float ResultingReactionCoef ;

        public float TargetReactionCoef ;

        public ReactiveProperty<float> this[ProcessParameter parameter]
        {
            get
            {
                if (!Parameters.ContainsKey(parameter))
                {
                    Parameters.Add(parameter, new ReactiveProperty<float>(0.0f));
                }
                return Parameters[parameter] ?? (Parameters[parameter] = new ReactiveProperty<float>());
            }
        }

        public void Dispose() => Parameters.Clear();

        /// <summary>
        /// Returns a score from 0 to 1 that peaks at the ideal and falls linearly to 0 at the range
        /// end on that side. With min 0, max 10 and ideal 5, current 2.5 gives InverseLerp(0, 5,
        /// 2.5) = 0.5, current 7.5 gives InverseLerp(10, 5, 7.5) = 0.5, and current 11 gives 0.
        /// </summary>
        public float CalculateValueOnLine(
            float minValue,
            float maxValue,
            float idealValue,
            float currentValue)
        {
            if (Mathf.Approximately(minValue, maxValue))
            {
                return Mathf.Approximately(currentValue, minValue) ? 1f : 0.0f;
            }

            idealValue = Mathf.Clamp(idealValue, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));

            if(currentValue < Mathf.Min(minValue, maxValue)
                || currentValue > Mathf.Max(minValue, maxValue))
            {
                return 0.0f;
            }

            // An ideal at one end of the range makes the score rise across the whole range toward
            // that end: ideal 0 in range 0 to 10 with current 2 gives 0.8.
            return Mathf.Approximately(idealValue, minValue)
                ? Mathf.InverseLerp(maxValue, minValue, currentValue)
                : Mathf.Approximately(idealValue, maxValue) 
                    ? Mathf.InverseLerp(minValue, maxValue, currentValue) 
                    : Mathf.InverseLerp(currentValue <= idealValue ? minValue : maxValue, idealValue, currentValue);
        }
    }
}
