/*
 * Video pop-up window that plays the given clip. Each time the video reaches its end, it fades in
 * a replay button that becomes clickable only when the fade finishes. Pressing replay fades the
 * button out and restarts playback, and the close button is forwarded as CloseCommand. Show resets
 * the replay overlay and attaches the button and video listeners, and Hide detaches them.
 */
using System;
using DG.Tweening;
using TMPro;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Game
{
    public class UITechCardVideoPopWindow : UISimpleWindow
    {
        [SerializeField]
        private TextMeshProUGUI headerLabel;

        [SerializeField]
        private Button closeButton;
        
        [SerializeField]
        private VideoPlayer videoPlayer;

        [SerializeField]
        private Button replayButton;

        [SerializeField]
        private CanvasGroup replayCanvas;
        
        [SerializeField]
        private float replayAnimationDuration;
        
        [SerializeField]
        private Ease replayEase;

       public readonly ReactiveCommand CloseCommand = new ReactiveCommand();
       
       /// <summary>
       /// Holds the fade-in tween so that a new end of video, a replay press or a new Show can stop
       /// it before it completes.
       /// </summary>
       private Tween _replayTween;

        public override void Show()
        {
            base.Show();
            // Stops a fade-in left over from an earlier show and hides the overlay, so it starts
            // invisible and not clickable.
            _replayTween?.Kill();
            replayCanvas.alpha = 0;
            replayButton.interactable = false;
            

            videoPlayer.loopPointReached += VideoPlayerOnLoopPointReached;
            replayButton.onClick.AddListener(OnVideoReplayPress);
            closeButton.onClick.AddListener(OnClosePress);
        }

        public override void Hide(Action onHide = null)
        {
            closeButton.onClick.RemoveListener(OnClosePress);
            replayButton.onClick.RemoveListener(OnVideoReplayPress);
            videoPlayer.loopPointReached -= VideoPlayerOnLoopPointReached;
            base.Hide(onHide);
        }

        public void SetHeader(string text) => headerLabel.text = text;

        public void SetVideoClip(VideoClip clip)
        {
            if (clip != null)
            {
                videoPlayer.clip = clip;
                // Stop followed by Play restarts from the beginning, even when the same clip was
                // already playing.
                videoPlayer.Stop();
                videoPlayer.Play();
            }
        }
        
        /// <summary>
        /// Called when the clip reaches its end. The overlay is reset to transparent and then faded
        /// to 1 over replayAnimationDuration. The button becomes interactable only in OnComplete,
        /// so a click during the fade does nothing.
        /// </summary>
        private void VideoPlayerOnLoopPointReached(VideoPlayer source)
        {
            _replayTween?.Kill();
            replayCanvas.alpha = 0;
            replayButton.interactable = false;
            _replayTween = replayCanvas
                .DOFade(1f, replayAnimationDuration)
                .SetEase(replayEase)
                .OnComplete(() =>
                {
                    replayButton.interactable = true;
                });
        }

        private void OnVideoReplayPress()
        {
            // Killing the fade-in first keeps its OnComplete from re-enabling the button after
            // this press.
            _replayTween?.Kill();
            replayButton.interactable = false;
            replayCanvas
                .DOFade(0f, replayAnimationDuration)
                .SetEase(replayEase);
            
            videoPlayer.Stop();
            videoPlayer.Play();
        }

        private void OnClosePress()
        {
            // The window does not hide itself. Hiding is left to whoever handles CloseCommand.
            CloseCommand.Execute();
        }
    }
}
