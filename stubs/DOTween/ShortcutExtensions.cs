// Stand-in for DOTween's ShortcutExtensions: the Transform tweens and Component.DOKill that the game calls.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Add(new TweenerCore<Vector3>(target, () => target.position, value => target.position = value, endValue, duration,
                (a, b, t) => a + (b - a) * t));

        public static TweenerCore<Quaternion> DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            DOTween.Add(new TweenerCore<Quaternion>(target, () => target.localRotation, value => target.localRotation = value, endValue,
                duration, Lerp));

        /// <summary>Kills the tweens of that target; their OnComplete fires only with complete.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.KillTarget(target, complete);

        /// <summary>Normalized linear interpolation along the shorter arc.</summary>
        private static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            var sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1f : 1f;
            var q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t,
                a.w + (sign * b.w - a.w) * t);
            var length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }
    }
}
