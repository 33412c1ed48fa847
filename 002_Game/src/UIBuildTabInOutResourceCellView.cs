/*
 * Shows one resource icon by replacing the sprite of the Inspector-assigned Image.
 */
using LocalizationService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UIBuildTabInOutResourceCellView: MonoBehaviour
    {
        [SerializeField] private Image icon;

        public void SetIcon(Sprite resourceIcon)
        {
            icon.sprite = resourceIcon;
        }
    }
}
