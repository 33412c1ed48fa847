/*
 * Sets a color on a UI Graphic, passing Image targets through SetPreparedColor. Both methods
 * return without doing anything when the target is null or is a destroyed Unity object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Utils.Extensions {
public static class UIExtensions {
    public static void TrySetPreparedColor(this Graphic target, Color color) {
        if (target == null)  return;

        if (target is Image image) {
            image.SetPreparedColor(color);
        }
        else {
            target.color = color;
        }
    }

    public static void SetPreparedColor(this Image image, Color color) {
        if (image == null)  return;
        image.color = color;
    }
}
}
