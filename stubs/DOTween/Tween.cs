// Stand-in for DOTween's tweens (DG.Tweening.Tween, Tweener, Sequence): a timeline that DOTween's manager advances by
// Time.deltaTime each frame, with loops (Restart or Yoyo) and OnComplete at the end. Every tween runs linear.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>The eases that the game names; the stand-in runs every tween linear, as the eases only shape the animation.</summary>
    public enum Ease
    {
        Unset,
        Linear,
        InCubic,
        InOutSine,
        InOutExpo,
        InOutBack
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public abstract class Tween
    {
        internal object Target;
        internal float Duration;
        internal int Loops = 1;
        internal LoopType LoopType;
        internal TweenCallback OnCompleteCallback;
        internal bool Active = true;
        private float _elapsed;

        internal bool Completed { get; private set; }

        internal void Advance(float deltaTime) => Goto(_elapsed + deltaTime);

        /// <summary>Puts the tween at that time from its start, looping as set; reaching the end fires OnComplete once.</summary>
        internal void Goto(float elapsed)
        {
            var completes = Loops >= 0 && elapsed >= Duration * Loops;
            _elapsed = completes ? Duration * Loops : elapsed;
            var loop = completes ? Loops - 1 : Duration > 0 ? (int)(_elapsed / Duration) : 0;
            var position = completes ? Duration : _elapsed - loop * Duration;
            if (LoopType == LoopType.Yoyo && loop % 2 == 1)
                position = Duration - position;
            Apply(position);
            if (!completes || Completed)
                return;
            Completed = true;
            OnCompleteCallback?.Invoke();
        }

        /// <summary>Sets the target to the tween's state at that position within one loop.</summary>
        internal abstract void Apply(float position);
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>A tween of one value of a target, from the value it has when the tween starts (or a From value) to an end value.</summary>
    public sealed class TweenerCore<T> : Tweener
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private readonly T _endValue;
        private T _startValue;
        private bool _started;

        internal TweenerCore(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            Target = target;
            Duration = duration;
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            _lerp = lerp;
        }

        internal void SetFrom(T fromValue)
        {
            _startValue = fromValue;
            _started = true;
            _setter(fromValue);
        }

        internal override void Apply(float position)
        {
            if (!_started)
            {
                _startValue = _getter();
                _started = true;
            }
            _setter(_lerp(_startValue, _endValue, Duration > 0 ? position / Duration : 1f));
        }
    }

    /// <summary>Tweens and callbacks placed on one timeline; a joined tween starts with the last appended one.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<(float Time, Tween Tween)> _tweens = new List<(float, Tween)>();
        private readonly List<(float Time, TweenCallback Callback)> _callbacks = new List<(float, TweenCallback)>();
        private float _lastAppendTime;
        private int _firedCallbacks;

        public Sequence Join(Tween tween)
        {
            DOTween.Remove(tween);
            _tweens.Add((_lastAppendTime, tween));
            Duration = Math.Max(Duration, _lastAppendTime + tween.Duration * tween.Loops);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            Duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            _callbacks.Add((Duration, callback));
            return this;
        }

        internal override void Apply(float position)
        {
            foreach (var (time, tween) in _tweens)
                if (tween.Active && position >= time)
                    tween.Goto(position - time);
            while (_firedCallbacks < _callbacks.Count && _callbacks[_firedCallbacks].Time <= position)
                _callbacks[_firedCallbacks++].Callback();
        }
    }
}
