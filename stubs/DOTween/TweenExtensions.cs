// Stand-in for DOTween's control and settings extensions (TweenExtensions, TweenSettingsExtensions): Kill is an
// extension, so it is safe on a null tween; Kill(true) first sends the tween to its end, firing its callbacks.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.Active)
                return;
            // As in DOTween, a tween with infinite loops has no end to complete to.
            if (complete && t.Loops >= 0)
                t.Goto(t.Duration * t.Loops);
            t.Active = false;
            DOTween.Remove(t);
        }

        public static T Play<T>(this T t) where T : Tween => t;
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;

        public static T SetLoops<T>(this T t, int loops) where T : Tween => t.SetLoops(loops, LoopType.Restart);

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.Loops = loops;
            t.LoopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnCompleteCallback = action;
            return t;
        }

        /// <summary>Starts the tween from that value instead of the target's current one, and sets it at once.</summary>
        public static TweenerCore<T> From<T>(this TweenerCore<T> t, T fromValue)
        {
            t.SetFrom(fromValue);
            return t;
        }
    }
}
