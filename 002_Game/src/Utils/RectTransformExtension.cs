/*
 * Builds a Rect whose position comes from the RectTransform's center converted to world space, and
 * whose size is the local, unscaled rect size.
 */
using UnityEngine;

namespace Game.Utils
    {
    public static class RectTransformExtension
    {
        //Возвращает прямоугольник трансформа, учитывая локацию и поворот.
        public static Rect GetRect(this RectTransform transform)
        {
            var rect = transform.rect;
            return new Rect(transform.TransformPoint(rect.center.x, rect.center.y, 0),rect.size);
        }
    }
}
