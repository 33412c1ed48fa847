/*
 * Positions a pop-up at the mouse cursor every frame and sizes its body to fit the description
 * text. Show caches the parent rect and the camera used to convert screen points. LateUpdate then
 * moves rootRect to the cursor and switches bodyRect between the left and right layouts, depending
 * on which side of the parent's local origin the cursor is on. It also recomputes the body height,
 * but only when the description's preferred height changes. SetText and SetDescriptionText only
 * fill the labels, and the layout follows on the next LateUpdate.
 */
using TMPro;
using UIService;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Моё окно, где находится содержимое, которое зависит от иконки
    /// </summary>
    public class UIResourcePopUpWindow : UISimpleWindow
    {
        [Header("Common")]
        [SerializeField]
        private TextMeshProUGUI textLabel;

        [SerializeField]
        private TextMeshProUGUI descriptionLabel;

        [SerializeField]
        private RectTransform bodyRect;
        
        [SerializeField]
        private RectTransform rootRect;
        
        /// <summary>
        /// Layout applied to bodyRect when the cursor's local x is zero or less.
        /// </summary>
        [Header("Left")]
        [SerializeField]
        private Vector2 leftBodyPosition;
        [SerializeField]
        private Vector2 leftMinAnchors;
        [SerializeField]
        private Vector2 leftMaxAnchors;
        [SerializeField]
        private Vector2 leftPivot;
        
        /// <summary>
        /// Layout applied to bodyRect when the cursor's local x is greater than zero.
        /// </summary>
        [Header("Right")]
        [SerializeField]
        private Vector2 rightBodyPosition;
        [SerializeField]
        private Vector2 rightMinAnchors;
        [SerializeField]
        private Vector2 rightMaxAnchors;
        [SerializeField]
        private Vector2 rightPivot;

        /// <summary>
        /// Fixed vertical parts added to the measured description height in CalculateTextSize.
        /// </summary>
        [Header("Sizes")]
        [SerializeField]
        private float topOffset;

        [SerializeField]
        private float bottomOffset;

        [SerializeField]
        private float titleHeight;

        [SerializeField]
        private float lineSpace;

        private RectTransform _parentRect;
        private Canvas _parentCanvas;
        private Camera _renderCamera;
        /// <summary>
        /// Last preferred description height applied to the body. It starts at 0, so the first
        /// resize happens only once the preferred height is non-zero.
        /// </summary>
        private float _currentHeight;

        public override void Show()
        {
            base.Show();
            
            // Show must run before the first LateUpdate, because these cached references are used
            // there. The cursor is converted into the local space of rootRect's parent.
            _parentRect = rootRect.parent.GetComponent<RectTransform>();
            _parentCanvas = GetComponentInParent<Canvas>();
            _renderCamera = null;
            // Overlay canvases convert screen points with a null camera. Other render modes need
            // the canvas camera, with Camera.main as the fallback when none is assigned.
            if (_parentCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                _renderCamera = _parentCanvas.worldCamera ?? Camera.main;
            }
        }

        public void SetText(string text)
        {
            textLabel.text = text;
        }
        
        public void SetDescriptionText(string text)
        {
            descriptionLabel.text = text;
        }

        private void LateUpdate()
        {
            // Position first, then size. LateUpdate runs after Update, so text set during this
            // frame is measured in the same frame.
            SetPositionFromScreenPoint(Input.mousePosition);
            CalculateTextSize();
        }

        private void SetPositionFromScreenPoint(Vector2 screenPosition)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRect, screenPosition, _renderCamera, out var point);
            rootRect.anchoredPosition = point;
            // A point exactly at x = 0 takes the left layout.
            if (point.x > 0)
            {
                bodyRect.pivot = rightPivot;
                bodyRect.anchorMin = rightMinAnchors;
                bodyRect.anchorMax = rightMaxAnchors;
                bodyRect.anchoredPosition = rightBodyPosition;
            }
            else
            {
                bodyRect.pivot = leftPivot;
                bodyRect.anchorMin = leftMinAnchors;
                bodyRect.anchorMax = leftMaxAnchors;
                bodyRect.anchoredPosition = leftBodyPosition;
            }
        }

        private void CalculateTextSize()
        {
            /*
            Размер канваса = 
            BottomOffset 
            + TopOffset 
            + TextPreferredSize 
            + Title 
            + LineSpace
            
            */
            var newSize = descriptionLabel.GetPreferredValues();

            // Exact float comparison: the body and text rects are rewritten only when the
            // preferred height differs from the last one applied.
            if (_currentHeight == newSize.y)
            {
                return;
            }

            _currentHeight = newSize.y;
            // For example, top 20, bottom 20, title 40, line space 10 and a text height of 110
            // give a body height of 200.
            var canvasHeight = topOffset + bottomOffset + titleHeight + lineSpace + newSize.y;

            var canvasSize = bodyRect.sizeDelta;
            canvasSize.y = canvasHeight;
            bodyRect.sizeDelta = canvasSize;

            // The description rect gets the measured height as well, while its width is kept.
            var textSize = descriptionLabel.rectTransform.sizeDelta;
            textSize.y = newSize.y;
            descriptionLabel.rectTransform.sizeDelta = textSize;
        }
    }
}
