/*
 * A settings window with sliders for sound effects, music and mouse. While it is shown, each
 * slider change is forwarded through its matching ReactiveCommand. The close button is exposed
 * through ButtonsProvider.
 */
using System;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Game.UI;

namespace Game
{

    public class UIMainMenuSettingsWindow : UISimpleWindow
    {
        public readonly ReactiveCommand<float> SFXValueChanged = new ReactiveCommand<float>();
        public readonly ReactiveCommand<float> MusicValueChanged = new ReactiveCommand<float>();
        public readonly ReactiveCommand<float> MouseValueChanged = new ReactiveCommand<float>();


        [SerializeField] private ButtonsProvider buttonsProvider;
        [SerializeField] private Slider sfxSlider;
        [SerializeField] private Slider musicSlider;
        [SerializeField] private Slider mouseSlider;
        
        public IButtonsProvider ButtonsProvider => buttonsProvider;


        public override void Show()
        {
            base.Show();
            
            // Listeners are added on every Show and removed in Hide, so a window shown again does
            // not forward each change twice.
            sfxSlider.onValueChanged.AddListener(OnSFXValueChanged);
            musicSlider.onValueChanged.AddListener(OnMusicValueChanged);
            mouseSlider.onValueChanged.AddListener(OnMouseValueChanged);
        }
        
        
        public override void Hide(Action onHide = null)
        {
            sfxSlider.onValueChanged.RemoveListener(OnSFXValueChanged);
            musicSlider.onValueChanged.RemoveListener(OnMusicValueChanged);
            mouseSlider.onValueChanged.RemoveListener(OnMouseValueChanged);
            
            base.Hide(onHide);
        }


        /// <summary>
        /// Setting a slider value while the window is shown raises onValueChanged when the value
        /// differs, and that event reaches the matching command.
        /// </summary>
        public void SetSFXLevel(float value) => sfxSlider.value = value;

        public void SetMusicLevel(float value) => musicSlider.value = value;
        
        public void SetMouseLevel(float value) => mouseSlider.value = value;


        /// <summary>
        /// Each handler only relays the slider value; the range and step come from the slider's own
        /// settings.
        /// </summary>
        private void OnSFXValueChanged(float value) => SFXValueChanged.Execute(value);
        
        
        private void OnMusicValueChanged(float value) => MusicValueChanged.Execute(value);
        
        
        private void OnMouseValueChanged(float value) => MouseValueChanged.Execute(value);
        
    }

}
