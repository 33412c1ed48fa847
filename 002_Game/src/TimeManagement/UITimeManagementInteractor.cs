/*
 * Connects the HUD's three speed buttons and the pause flag to Unity's time scale, and mirrors the
 * game clock into the HUD text. Every speed change goes through SetTimeScale, which sets the time
 * scale, writes the pause stat and highlights the matching button. The interactor also registers
 * itself in the entity storage as the ITimeController for as long as it lives. The clock label
 * updates from the GameTimeValue stat's change event, which Dispose detaches.
 */
using System;
using EntityService;
using InteractorService;
using UIService;
using Zenject;
using Game.Utils;
using UniRx;

namespace Game.TimeManagement
{
    public class UITimeManagementInteractor : Interactor, ITimeController
    {
        private const string PauseButtonID = "pause";
        private const string NormalSpeedButtonID = "normalSpeed";
        private const string AccelerationButtonID = "acceleration";

        /// <summary>
        /// Scale used by the acceleration button; UpdateButtonStates compares against it to
        /// highlight that button.
        /// </summary>
        private const int AcceleratedTimeScale = 3;
        
        private readonly IUIService _uiService;
        private readonly EntityStorage _entityStorage;
        private readonly Services.IFlagsManager _flagsManager;
        private readonly ITime _unityTime;
        private GameTimeEntity _gameTimeEntity;
        private UIGameHudWindow _window;

        public string                 Guid => "ITimeController";

        public UITimeManagementInteractor(IUIService uiService, EntityStorage entityStorage, ITime unityTime, Services.IFlagsManager flags)
        {
            _uiService = uiService;
            _entityStorage = entityStorage;
            _unityTime = unityTime;
            _flagsManager = flags;
        }

        public override void Init()
        {
            base.Init();
            _window = _uiService.Show<UIGameHudWindow>();

            // Subscribe time buttons
            _window.ButtonsProvider.Subscribe(PauseButtonID, SetPausedTimeSpeed);
            _window.ButtonsProvider.Subscribe(NormalSpeedButtonID, SetNormalTimeSpeed);
            _window.ButtonsProvider.Subscribe(AccelerationButtonID, SetAcceleratedTimeSpeed);

            _gameTimeEntity = _entityStorage.GetSingleByType<GameTimeEntity>();
            _gameTimeEntity.Stats.Get<TimeSpan>(GameTimeEntity.GameTimeValue).OnValueChange += SetTimeValue;

            // The cast truncates, so the initial highlight matches only the whole-number scales 0,
            // 1 and 3.
            UpdateButtonStates((int)_unityTime.TimeScale());

            _flagsManager.GetOrCreateFlagReactiveProperty<PauseFlag>().Subscribe(x =>
            {
                // A true flag pauses and a false one sets normal speed, so clearing the flag also
                // drops an accelerated scale back to 1.
                if (x)
                    SetPausedTimeSpeed();
                else
                    SetNormalTimeSpeed();
            }).AddTo(CompositeDisposable);

            _entityStorage.RegisterTemporalEntityAsType<UITimeManagementInteractor , ITimeController>(this).AddTo(CompositeDisposable);
        }

        public void SetAcceleratedTimeSpeed() => SetTimeScale(AcceleratedTimeScale);
        public void SetNormalTimeSpeed() => SetTimeScale(1);
        public void SetPausedTimeSpeed() => SetTimeScale(0);

        private void SetTimeValue(StatChangeData<TimeSpan> obj)
        {
            TimeSpan time = obj.NewValue;
            // Hours and minutes are zero-padded to two digits, so 1 day 9 hours 5 minutes renders
            // the day label followed by 1 09:05.
            string timeText = $"День {time.Days} {time.Hours:D2}:{time.Minutes:D2}";
            _window.SetTimeText(timeText);
        }
        
        private void SetTimeScale(int timeScale)
        {
            _unityTime.SetTimeScale(timeScale);
            // The stored pause flag is true only at scale 0.
            _gameTimeEntity.Stats.Set("game_time_pause", timeScale == 0);
            UpdateButtonStates(timeScale);
        }

        private void UpdateButtonStates(int timeScale)
        {
            _window.ButtonsProvider.ShowBG(PauseButtonID, timeScale == 0);
            _window.ButtonsProvider.ShowBG(NormalSpeedButtonID, timeScale == 1);
            _window.ButtonsProvider.ShowBG(AccelerationButtonID, timeScale == AcceleratedTimeScale);
        }

        public override void Dispose()
        {
            // This handler was attached as a plain event handler rather than through
            // CompositeDisposable, so it has to be detached here.
            _gameTimeEntity.Stats.Get<TimeSpan>(GameTimeEntity.GameTimeValue).OnValueChange -= SetTimeValue;

            base.Dispose();
        }
    }
}
