/*
 * View for one input resource cell on the tech card. It sets the icon, the count text and the
 * resource id of the nested item cell, and selects an arrow appearance through a MonoStateGroup
 * state index.
 */
using Game.Utils.MonoState.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UITechCardInputResourceCellView : MonoBehaviour
    {
        [SerializeField]
        private Image resourceIcon;

        [SerializeField]
        private TextMeshProUGUI countLabel;

        [SerializeField]
        private MonoStateGroup arrowState;

        [SerializeField]
        private UIResourceItemCellView itemCellView;

        public void SetResourceId(string resourceId) => itemCellView.SetResourceId(resourceId);

        public void SetIconSprite(Sprite iconSprite) => resourceIcon.sprite = iconSprite;

        public void SetCountText(string text) => countLabel.text = text;

        /// <summary>
        /// The tech card interactor passes 0 for most cells, and 1 or 2 for the first and third
        /// cells when a recipe has more than three inputs.
        /// </summary>
        public void SetArrowState(int value)
        {
            arrowState.State = value;
        }
    }
}
