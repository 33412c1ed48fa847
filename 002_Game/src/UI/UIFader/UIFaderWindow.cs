/*
 * Tweens the CanvasGroup alpha to 1 in Fade and to 0 in FadeOut over duration with the serialized
 * ease, and calls onEnd when the tween completes. DOKill first stops any fade still running on bg,
 * and the onEnd of that interrupted fade is not called.
 */
using DG.Tweening;
using UIService;
using UnityEngine;

namespace Game.UI.UIFader
{
    public class UIFaderWindow : UISimpleWindow
    {
        [SerializeField] private CanvasGroup bg;
        [SerializeField] private float duration;
        [SerializeField] private Ease ease;

        public void Fade(System.Action onEnd)
        {
            bg.DOKill();
            bg.DOFade(1f, duration)
                .SetEase(ease)
                .OnComplete(()=>
                {
                    onEnd?.Invoke();
                });
        }
    
        public void FadeOut(System.Action onEnd)
        {
            bg.DOKill();
            bg.DOFade(0f, duration)
                .SetEase(ease)
                .OnComplete(()=>
                {
                    onEnd?.Invoke();
                });
        }
    }
}
