/*
 * HUD window that shows a time label set through SetTimeText and exposes its buttons provider so
 * button presses can be subscribed by ID.
 */
using UnityEngine;
using UIService;
using Game.UI;
using TMPro;

namespace Game.TimeManagement
{
    public class UITimeManagementWindow : UISimpleWindow
    {
        [SerializeField] private TextMeshProUGUI    timeText;
        [SerializeField] private ButtonsProvider buttonsProvider;
        public IButtonsProvider ButtonsProvider => buttonsProvider;


        public void SetTimeText(string text)
        {
            timeText.text = text;
        }
    }
}
