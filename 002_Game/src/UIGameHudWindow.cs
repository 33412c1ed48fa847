/*
 * Holds the serialized references of the HUD window: button provider, clock text, honey and energy
 * counters, and tab, workers and demolish containers. It exposes them and simple setters for
 * UIGameHudInteractor to drive.
 */
using Game.NpcModule;
using Game.QuestModule;
using Game.Structures.UI;
using Game.UI;
using TMPro;
using UIService;
using UnityEngine;

namespace Game
{
    public class UIGameHudWindow : UISimpleWindow
    {
        [SerializeField] private ButtonsProvider buttonsProvider;

        [SerializeField] private TextMeshProUGUI timeText;
        
        [Header("Resources")]
        [SerializeField] private ResourceView honeyResourceView;
        [SerializeField] private ResourceView energyResourceView;
        
        [Header("TabCategory")] 
        [SerializeField] private RectTransform tabCategoryContainer;
        [SerializeField] private RectTransform tabCategoryItemContainer;

        #region Workers

        [SerializeField] private RectTransform workersButtonContainer;
        
        #endregion
        
        #region Demolish

        [SerializeField] private RectTransform demolishButtonContainer;

        #endregion

        public IButtonsProvider ButtonsProvider => buttonsProvider;
        public RectTransform TabCategoryContainer => tabCategoryContainer;
        public RectTransform TabCategoryItemContainer => tabCategoryItemContainer;
        public RectTransform WorkersButtonContainer => workersButtonContainer;
        public RectTransform DemolishButtonContainer => demolishButtonContainer;

        /// <summary>
        /// The key under which the quest button lives in ButtonsProvider; the interactor uses it to
        /// subscribe, toggle and locate the button.
        /// </summary>
        public const string QuestButtonKey = "quest";

        /// <summary>
        /// Formats with no decimals plus an "x" suffix, so 12.6 shows as "13x".
        /// </summary>
        public void SetHoneyResourceCount(float value)
        {
            honeyResourceView.UpdateValue($"{value:0}x");
        }
        
        public void SetEnergyResourceCount(float value)
        {
            // Uses the same format as the honey counter.
            energyResourceView.UpdateValue($"{value:0}x");
        }

        /// <summary>
        /// Shows the text as given, with no formatting.
        /// </summary>
        public void SetTimeText(string text)
        {
            timeText.text = text;
        }
    }
}
