/*
 * HUD window with a serialized icon image and text label. SetIcon swaps the sprite, and
 * UpdateProgress shows whatever string the caller formats, such as "3/10".
 */
using UIService;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Game
{
    public class UIGameHudActiveQuestWindow : UISimpleWindow
    {
        [SerializeField] private Image resourceIcon;
        [SerializeField] private TextMeshProUGUI label;
        
        public void SetIcon(Sprite icon)
        {
            resourceIcon.sprite = icon;
        }
        
        public void UpdateProgress(string value)
        {
            label.text = value;
        }
    }
}
