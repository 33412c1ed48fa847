/*
 * One row showing an icon, a caption and a value; SetData overwrites all three, using the Image
 * and labels assigned in the Inspector.
 */
using LocalizationService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UIBuildTabCellView: MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI nameLabel;
        [SerializeField] private TextMeshProUGUI valueLabel;

        public void SetData(Sprite iconSprite, string captionText, string valueText)
        {
            icon.sprite = iconSprite;
            nameLabel.text = captionText;
            valueLabel.text = valueText;
        }
    }
}
