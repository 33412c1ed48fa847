// Stand-in for UnityEngine.EventSystems.EventSystem and RaycastResult: the enabled EventSystem is current; a raycast hits
// the graphics whose rectangles hold the screen point, on canvases whose GraphicRaycaster is enabled.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
                current = null;
        }

        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }

        /// <summary>
        /// Only GraphicRaycasters are asked, and the hits stay in hierarchy order, whereas Unity
        /// asks every registered raycaster and sorts the results by depth and sorting order.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in FindObjectsOfType<GraphicRaycaster>().Where(raycaster => raycaster.isActiveAndEnabled))
            {
                var canvas = raycaster.gameObject.GetComponents<Canvas>().FirstOrDefault();
                if (canvas == null)
                    continue;
                var camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
                // No raycastTarget check is made, so a graphic that Unity would skip for
                // raycastTarget being off still counts as a hit here.
                foreach (var graphic in canvas.GetComponentsInChildren<Graphic>())
                    if (graphic.isActiveAndEnabled && BlocksRaycasts(graphic.transform) && Contains(graphic.rectTransform, eventData.position, camera))
                        raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
            }
        }

        private static bool Contains(RectTransform rectTransform, Vector2 screenPoint, Camera camera)
        {
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, camera, out var point))
                return false;
            var rect = rectTransform.rect;
            return point.x >= rect.xMin && point.x <= rect.xMax && point.y >= rect.yMin && point.y <= rect.yMax;
        }

        /// <summary>A CanvasGroup above the graphic with blocksRaycasts off hides it, up to a group that ignores its parents.</summary>
        private static bool BlocksRaycasts(Transform transform)
        {
            for (var current = transform; current != null; current = current.parent)
            {
                foreach (var group in current.gameObject.GetComponents<CanvasGroup>().Where(group => group.enabled))
                {
                    if (!group.blocksRaycasts)
                        return false;
                    if (group.ignoreParentGroups)
                        return true;
                }
            }
            return true;
        }
    }
}
