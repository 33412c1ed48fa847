/*
 * Sizes four RectTransforms so that together they cover the screen around a given zone and leave
 * the zone itself open. The left and right pieces reach from the zone's bottom edge to the screen
 * top, one piece sits directly above the zone, and a full-width strip lies below it.
 */
using System;
using UnityEngine;

namespace Game.UI
{
    [Serializable]
    public class HighlightMask
    {
        public GameObject Parent;
        public RectTransform TopLeft;
        public RectTransform TopCenter;
        public RectTransform TopRight;
        public RectTransform Bottom;
        
        public void OnCenterSquareChanged(RectTransform zone)
        {
            if (zone == null)
            {
                Debug.LogError("highlight mask: center image not set");
                return;
            }
	    
            var rect = zone.rect;
            var p1 = zone.TransformPoint(new Vector2(rect.xMin, rect.yMax));
            var p2 = zone.TransformPoint(new Vector2(rect.xMax, rect.yMax));
            var p3 = zone.TransformPoint(new Vector2(rect.xMin, rect.yMin));
            var scaleFactor = 1.0f / zone.root.GetComponentInChildren<Canvas>().scaleFactor;
        
            // The corners are compared with Screen sizes, so they are treated as pixels, and
            // dividing by the canvas scaleFactor turns them into canvas units. Example: a zone at
            // x 100..300 and y 200..400 on a 1000x800 screen at scale 2 gives TopLeft (50, 300),
            // TopCenter (100, 200), TopRight (350, 300) and Bottom (500, 100).
            TopLeft.sizeDelta = new Vector2(p1.x, Screen.height - p3.y) * scaleFactor;

            TopCenter.position = new Vector2(Mathf.Lerp(p1.x, p2.x, 0.5f), Screen.height);
            TopCenter.sizeDelta = new Vector2(p2.x - p1.x, Screen.height - p1.y) * scaleFactor;
            
            TopRight.sizeDelta = new Vector2(Screen.width - p2.x, Screen.height - p3.y) * scaleFactor;
            Bottom.sizeDelta = new Vector2(Screen.width, p3.y) * scaleFactor;
        }

        public void SetActive(bool x) => Parent.SetActive(x);
    }
}
