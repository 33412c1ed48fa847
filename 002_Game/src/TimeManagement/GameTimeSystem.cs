/*
 * Advances the game clock on every tick using Unity's scaled delta time. A private TimeSpan keeps
 * the exact elapsed game time. The GameTimeEntity stats are written only when the minute component
 * changes: the stored value gains one minute and the current hour is copied over. Init must run
 * before the first Tick, because it fetches the entity and seeds the clock from the stored value.
 */
using EntityService;
using Zenject;
using Game.Systems;
using System;

namespace Game.TimeManagement
{
    public class GameTimeSystem : UpdateTickSystem
    {
        private readonly EntityStorage _entityStorage;
        private readonly ITime _unityTime;
        private GameTimeEntity _gameTimeEntity;

        // Game time configuration
        private float _realToGameSecondsMultiplier;
        private TimeSpan _totalGameTime;
        private float _currentTime;

        private float _realSecondsPerGameHour = 60f;

        // Track the last minute to trigger events when a minute boundary is crossed
        private int _lastGameMinute = -1;
        
        
        public GameTimeSystem(EntityStorage entityStorage, ITime unityTime, TickableManager tickableManager) : base(
            tickableManager)
        {
            _entityStorage = entityStorage;
            _unityTime = unityTime;
        }

        public override void Init()
        {
            base.Init();
            _gameTimeEntity = _entityStorage.GetSingleByType<GameTimeEntity>();
            _totalGameTime = _gameTimeEntity.Stats.Get<TimeSpan>(GameTimeEntity.GameTimeValue).Value;
            _lastGameMinute = _totalGameTime.Minutes;
            // 3600 / 60 gives 60 game seconds per real second, so one game minute passes per real
            // second at time scale 1.
            _realToGameSecondsMultiplier = 3600 / _realSecondsPerGameHour;
        }

        public override void Tick()
        {
            Update();
        }

        private void Update()
        {
            // Calculate, how much time passed in game and update all time values in entity 
            double gameSeconds = _unityTime.DeltaTime() * _realToGameSecondsMultiplier;
            // Delta time is already scaled: a 0.02 s real frame at time scale 3 yields a deltaTime
            // of 0.06 and 3.6 game seconds. At scale 0 the clock does not advance.
            _totalGameTime = _totalGameTime.Add(TimeSpan.FromSeconds(gameSeconds));

            // If new minute started, update minutes in entity and other stats 
            if (_totalGameTime.Minutes != _lastGameMinute)
            {
                _lastGameMinute = _totalGameTime.Minutes;
                var storedTime = _gameTimeEntity.Stats.Get<TimeSpan>(GameTimeEntity.GameTimeValue, _totalGameTime).Value;
                _gameTimeEntity.Stats.Set(GameTimeEntity.GameTimeValue, storedTime.Add(new TimeSpan(0, 0, 1, 0)));
                int hour = _totalGameTime.Hours;
                _gameTimeEntity.Stats.Set(GameTimeEntity.GameTimeHour, hour);
            }
        }
    }
}
