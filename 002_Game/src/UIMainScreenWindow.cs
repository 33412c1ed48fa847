/*
 * A main menu window that exposes its Play and Settings button clicks as ReactiveCommands.
 */
using System;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{

    public class UIMainScreenWindow : UISimpleWindow
    {
        public readonly ReactiveCommand PlayClick = new ReactiveCommand();
        public readonly ReactiveCommand SettingsClick = new ReactiveCommand();


        [SerializeField] private Button playButton;
        [SerializeField] private Button settingsButton;
        
        
        public override void Show()
        {
            base.Show();
            // Listeners are added in Show and removed in Hide, so showing the window again does
            // not double each click.
            playButton.onClick.AddListener(OnPlayButtonClick);
            settingsButton.onClick.AddListener(OnSettingsButtonClick);
        }


        public override void Hide(Action onHide = null)
        {
            base.Hide(onHide);
            playButton.onClick.RemoveListener(OnPlayButtonClick);
            settingsButton.onClick.RemoveListener(OnSettingsButtonClick);
        }


        private void OnPlayButtonClick()
        {
            // The commands carry no payload, so subscribers learn only that a click happened.
            PlayClick.Execute();
        }


        private void OnSettingsButtonClick()
        {
            SettingsClick.Execute();
        }
    }

}
