/*
 * Holds the game clock as entity stats under the string keys below, with a fixed Guid; Init seeds
 * the clock at 1 day 9 hours and the hour stat at 9.
 */
using System;
using EntityService;

namespace Game.TimeManagement
{
    public class GameTimeEntity : IInitializableEntity
    {
        public const string GameTimeValue = "game_time_value";
        public const string GameTimeScale = "game_time_scale";
        public const string GameTimePause = "game_time_pause";
        public const string GameTimeHour = "game_time_hour";

        public EntityStats Stats;

        public string                 Guid => "GameTimeEntity";

        public GameTimeEntity()
        {
            Stats = new EntityStats();
        }

        public void Init()
        {
            // The arguments are days, hours, minutes and seconds.
            var startTime = new TimeSpan(1, 9, 0, 0);
            Stats.Set<TimeSpan>(GameTimeValue, startTime);
            Stats.Set<int>(GameTimeHour, startTime.Hours);
        }
    }
}
