using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game
{
    /// <summary>
    /// Sits on a resource icon and tells the HUD when the pointer enters or leaves it, so the HUD
    /// can show the resource's pop-up.
    /// </summary>
    public class UIResourceItemCellView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private string _resourceId;

        public void SetResourceId(string resourceId) => _resourceId = resourceId;

        public void OnPointerEnter(PointerEventData eventData)
        {
            MessageBroker.Default.Publish(new UIResourceHoverStartMessage { ResourceId = _resourceId });
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            MessageBroker.Default.Publish(new UIResourceHoverEndMessage());
        }
    }
}
