// Stand-in for DOTween's UI module (DG.Tweening.DOTweenModuleUI): the CanvasGroup, Image, LayoutElement and
// RectTransform tweens that the game calls; snapping rounds the tweened values to whole numbers.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Add(new TweenerCore<float>(target, () => target.alpha, value => target.alpha = value, endValue, duration,
                (a, b, t) => a + (b - a) * t));

        public static TweenerCore<float> DOFade(this Image target, float endValue, float duration) =>
            DOTween.Add(new TweenerCore<float>(target, () => target.color.a, value =>
            {
                var color = target.color;
                color.a = value;
                target.color = color;
            }, endValue, duration, (a, b, t) => a + (b - a) * t));

        public static TweenerCore<Color> DOColor(this Image target, Color endValue, float duration) =>
            DOTween.Add(new TweenerCore<Color>(target, () => target.color, value => target.color = value, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t)));

        public static TweenerCore<Vector2> DOMinSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.Add(new TweenerCore<Vector2>(target, () => new Vector2(target.minWidth, target.minHeight), value =>
            {
                target.minWidth = value.x;
                target.minHeight = value.y;
            }, endValue, duration, (a, b, t) => Lerp(a, b, t, snapping)));

        public static TweenerCore<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.Add(new TweenerCore<Vector2>(target, () => target.anchoredPosition, value => target.anchoredPosition = value, endValue,
                duration, (a, b, t) => Lerp(a, b, t, snapping)));

        public static TweenerCore<Vector2> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.Add(new TweenerCore<Vector2>(target, () => target.sizeDelta, value => target.sizeDelta = value, endValue, duration,
                (a, b, t) => Lerp(a, b, t, snapping)));

        private static Vector2 Lerp(Vector2 a, Vector2 b, float t, bool snapping)
        {
            var value = a + (b - a) * t;
            return snapping ? new Vector2(MathF.Round(value.x), MathF.Round(value.y)) : value;
        }
    }
}
