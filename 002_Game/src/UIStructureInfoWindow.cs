/*
 * View for the structure info window. The setters fill the title, description and icon, and clicks
 * on the close button are forwarded as CloseClickCommand. The button listener is added in Show and
 * removed in Hide, so paired Show and Hide calls do not stack listeners.
 */
using System;
using TMPro;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UIStructureInfoWindow : UISimpleWindow
    {
        [SerializeField]
        private TextMeshProUGUI titleLabel;
        [SerializeField]
        private TextMeshProUGUI descriptionLabel;
        [SerializeField]
        private Image iconImage;
        [SerializeField]
        private Button closeButton;

        /// <summary>
        /// Created once with the window, so it survives Hide and Show. Subscribers must dispose
        /// their own subscriptions.
        /// </summary>
        public readonly ReactiveCommand CloseClickCommand = new ReactiveCommand();

        public override void Show()
        {
            base.Show();
            // Added on each Show. A second Show without a Hide in between would add the listener
            // twice.
            closeButton.onClick.AddListener(OnCloseClick);
        }

        public void SetTitle(string text)
        {
            titleLabel.text = text;
        }
        
        public void SetDescription(string text)
        {
            descriptionLabel.text = text;
        }

        public void SetIconSprite(Sprite iconSprite)
        {
            iconImage.sprite = iconSprite;
        }

        public override void Hide(Action onHide = null)
        {
            closeButton.onClick.RemoveListener(OnCloseClick);
            base.Hide(onHide);
        }

        private void OnCloseClick()
        {
            CloseClickCommand.Execute();
        }
    }
}
