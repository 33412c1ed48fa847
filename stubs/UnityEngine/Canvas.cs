// Stand-in for UnityEngine's RectTransform, RectTransformUtility, Canvas, CanvasGroup and RenderMode: layout fields kept
// as Unity relates them; nothing is drawn. A Screen Space Overlay canvas has world units equal to screen pixels.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class RectTransform : Transform
    {
        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; }

        /// <summary>The pivot's place relative to the anchors' reference point; kept when anchors or pivot change, as in Unity.</summary>
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set
            {
                var reference = AnchorReference;
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        public Vector2 anchorMin
        {
            get => _anchorMin;
            set => KeepAnchoredPosition(() => _anchorMin = value);
        }

        public Vector2 anchorMax
        {
            get => _anchorMax;
            set => KeepAnchoredPosition(() => _anchorMax = value);
        }

        public Vector2 pivot
        {
            get => _pivot;
            set => KeepAnchoredPosition(() => _pivot = value);
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDelta * _pivot;
            set
            {
                var delta = value - offsetMin;
                sizeDelta -= delta;
                anchoredPosition += delta * (Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDelta * (Vector2.one - _pivot);
            set
            {
                var delta = value - offsetMax;
                sizeDelta += delta;
                anchoredPosition += delta * _pivot;
            }
        }

        /// <summary>The rectangle in local space, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                var size = sizeDelta + (_anchorMax - _anchorMin) * ParentRect.size;
                return new Rect(Vector2.zero - size * _pivot, size);
            }
        }

        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : Rect.zero;

        private Vector2 AnchorReference
        {
            get
            {
                var parentRect = ParentRect;
                return parentRect.position + (_anchorMin + (_anchorMax - _anchorMin) * _pivot) * parentRect.size;
            }
        }

        private void KeepAnchoredPosition(System.Action change)
        {
            var kept = anchoredPosition;
            change();
            anchoredPosition = kept;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The screen point in the rectangle's local space. With no camera (an overlay canvas) screen and world are the
        /// same; with one, the camera's ray is cut with the rectangle's plane, and a ray along the plane gives false.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var world = (Vector3)screenPoint;
            if (cam != null)
            {
                var plane = new Plane(rect.rotation * -Vector3.forward, rect.position);
                var ray = cam.ScreenPointToRay(screenPoint);
                if (!plane.Raycast(ray, out var enter))
                    return false;
                world = ray.GetPoint(enter);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
