/*
 * Tutorial overlay that shows a pointing hand, either pulsing at one point or sliding between two
 * points. Each show call first kills the running tween with completion, so only one hand animation
 * runs at a time. Hiding kills the tween again and deactivates the hand.
 */
using DG.Tweening;
using UnityEngine;
using UIService;

namespace Game.Tutorial
{
    public class UITutorialHandWindow : UISimpleWindow
    {
        [SerializeField] private RectTransform handTransform;
        [SerializeField] private Transform rotationTransform;
        [SerializeField] private GameObject handObject;
        
        /*Preset values*/
        private const float SwapEffectTime = 1.50f;
        private const float ClickAngle = -35;
        private const float ClickEffectTime = 1;
        
        private readonly Vector3 _clickAxle = new Vector3(1, 1, 0).normalized;

        private Tween _activeTween;

        public void ShowClickAtPoint(Vector3 pos , bool animated = true)
        {
            _activeTween.Kill(true);
            handTransform.position = pos;
            handObject.SetActive(true);
            // Moved last among its siblings, so the hand is drawn above the other windows under
            // the same parent.
            transform.SetAsLastSibling();
            if (animated)
                _activeTween = rotationTransform.DOLocalRotateQuaternion(Quaternion.identity, ClickEffectTime).
                    From(Quaternion.AngleAxis(ClickAngle,_clickAxle)).SetLoops(-1,LoopType.Yoyo).SetEase(Ease.InCubic);
        }

        public void ShowSwapAction(Vector3 startPos , Vector3 endPos)
        {
            ShowClickAtPoint(startPos , false);

            // With the default restart loop, the hand jumps back to startPos after each 1.5 s
            // slide.
            _activeTween = handTransform.DOMove(endPos , SwapEffectTime).SetLoops(-1).SetEase(Ease.InOutExpo);
        }

        public override void OnHided()
        {
            _activeTween.Kill(true);
            base.OnHided();
            handObject.SetActive(false); 
        }
    }
}
