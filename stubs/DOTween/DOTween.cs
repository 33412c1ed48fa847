// Stand-in for DOTween's manager (DG.Tweening.DOTween and its DOTweenComponent): the playing tweens, advanced in
// Update by a hidden MonoBehaviour that the first tween creates. A tween whose target is destroyed is dropped, as
// DOTween's safe mode does; destroying the component (EngineLoop.Reset) drops them all.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static DOTweenComponent _component;

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T tween) where T : Tween
        {
            if (_component == null)
                _component = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            _tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) => _tweens.Remove(tween);

        internal static int KillTarget(object target, bool complete)
        {
            var killed = _tweens.FindAll(tween => tween.Target == target);
            foreach (var tween in killed)
                tween.Kill(complete);
            return killed.Count;
        }

        internal static void Update(float deltaTime)
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (!tween.Active)
                    continue;
                if (tween.Target is UnityEngine.Object target && target == null)
                    tween.Kill();
                else
                {
                    tween.Advance(deltaTime);
                    if (tween.Completed)
                        tween.Kill();
                }
            }
        }

        internal static void Clear() => _tweens.Clear();
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        private void Update() => DOTween.Update(Time.deltaTime);

        private void OnDestroy() => DOTween.Clear();
    }
}
