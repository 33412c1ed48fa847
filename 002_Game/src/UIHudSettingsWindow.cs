/*
 * A settings window with three sliders whose changes are raised again as public float commands.
 * Show adds the slider listeners, and Hide removes them before hiding, so changes are forwarded
 * only while the window is shown. The Set methods move a slider directly. A Set that changes a
 * value while the window is shown also goes out through the matching command.
 */
using System;
using Game.UI;
using UIService;
using UnityEngine;
using UniRx;
using UnityEngine.UI;

namespace Game
{
	public class UIHudSettingsWindow : UISimpleWindow
	{
		public IButtonsProvider ButtonsProvider => buttonsProvider;
		
		[SerializeField]private ButtonsProvider buttonsProvider;
		
		[SerializeField]
		private Slider sfxSlider;
		
		[SerializeField]
		private Slider musicSlider;

		[SerializeField]
		private Slider mouseSlider;

		public readonly ReactiveCommand<float> SFXValueChanged = new ReactiveCommand<float>();
		public readonly ReactiveCommand<float> MusicValueChanged = new ReactiveCommand<float>();
		public readonly ReactiveCommand<float> MouseValueChanged = new ReactiveCommand<float>();

		public override void Show()
		{
			base.Show();
			// The handlers are passed as method groups, so Hide's RemoveListener calls match these
			// same handlers.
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

		public void SetSFXLevel(float value)
		{
			// Setting the value raises onValueChanged only when the new value differs from the
			// current one.
			sfxSlider.value = value;
		}
		
		public void SetMusicLevel(float value)
		{
			musicSlider.value = value;
		}
		
		public void SetMouseLevel(float value)
		{
			mouseSlider.value = value;
		}

		private void OnSFXValueChanged(float value)
		{
			SFXValueChanged.Execute(value);
		}

		private void OnMusicValueChanged(float value)
		{
			MusicValueChanged.Execute(value);
		}

		private void OnMouseValueChanged(float value)
		{
			MouseValueChanged.Execute(value);
		}
	}
}
