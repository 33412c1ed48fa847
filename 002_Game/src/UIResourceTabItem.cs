/*
 * Tab item holding the views for one resource. The tab interactor fills its labels and icon, and
 * each time the item is enabled it passes its ResourceId to the nested cell view.
 */
using Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// Айтем таба ресурсов 
    /// </summary>
    public class UIResourceTabItem:MonoBehaviour
    {
        public string ResourceId;
        public Image ResourceIconImage;
        public TextMeshProUGUI CountLabel;
        public TextMeshProUGUI CaptionLabel;

        [SerializeField]
        private UIResourceItemCellView itemCellView;

        private void OnEnable()
        {
            itemCellView.SetResourceId(ResourceId);
        }
    }
}
