/*
 * Describes one tutorial hand hint: a click at a point, or a swap from a start point to
 * EndPosition. The start point is either fixed or computed on each read through a supplied
 * function. A flag kept in step with that function decides which of the two StartPosition returns.
 */
using System;
using UnityEngine;

namespace Game
{
    public struct TutorialHandAdviceInfo
    {
        public bool IsActive;

        public Vector3 EndPosition;

        public Vector3 StartPosition
        {
            // When the start is dynamic, the function is called on every read, so a moving target
            // is followed. Setting this property stores the fixed value but leaves an existing
            // function in place, and that function keeps taking precedence.
            get => _startPositionIsDynamic ? GetStartPositionFunc.Invoke() : _startPosition;
            set => _startPosition = value;
        }

        public TutorialHandBehaviourType Behaviour;

        private bool _startPositionIsDynamic;
        private Vector3 _startPosition;
        private Func<Vector3> _getStartPositionFunc;

        public Func<Vector3> GetStartPositionFunc
        {
            get => _getStartPositionFunc;
            set
            {
                _getStartPositionFunc = value;
                // Assigning null switches StartPosition back to the stored fixed value.
                _startPositionIsDynamic = _getStartPositionFunc != null;
            }
        }

        public TutorialHandAdviceInfo(Vector3 clickPosition)
        {
            IsActive = true;
            Behaviour = TutorialHandBehaviourType.Click;
            _startPosition = clickPosition;
            EndPosition = default;

            _getStartPositionFunc = null;
            _startPositionIsDynamic = false;
        }

        public TutorialHandAdviceInfo(Vector3 swapStart, Vector3 swapEnd)
        {
            IsActive = true;
            Behaviour = TutorialHandBehaviourType.Swap;
            _startPosition = swapStart;
            EndPosition = swapEnd;

            _getStartPositionFunc = null;
            _startPositionIsDynamic = false;
        }

        public TutorialHandAdviceInfo(Func<Vector3> getSwapStart, Vector3 swapEnd)
        {
            IsActive = true;
            Behaviour = TutorialHandBehaviourType.Swap;
            _getStartPositionFunc = getSwapStart;
            EndPosition = swapEnd;

            _startPosition = default;
            _startPositionIsDynamic = true;
        }
    }
}
