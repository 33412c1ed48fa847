using System;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// The HUD's work-shifts button, shown in the HUD's workers container; it raises Click while
    /// shown.
    /// </summary>
    public class UIWorkShiftButtonWindow : UISimpleWindow
    {
        public readonly ReactiveCommand Click = new ReactiveCommand();

        [SerializeField] private Button button;

        public RectTransform ButtonRect => button.GetComponent<RectTransform>();

        public override void Show()
        {
            base.Show();
            button.onClick.AddListener(OnButtonClick);
        }

        public override void Hide(Action onHide = null)
        {
            base.Hide(onHide);
            button.onClick.RemoveListener(OnButtonClick);
        }

        private void OnButtonClick()
        {
            Click.Execute();
        }
    }
}
