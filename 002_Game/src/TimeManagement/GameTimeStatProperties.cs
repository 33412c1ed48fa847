using System;
using EntityService;

namespace Game.TimeManagement
{
    /// <summary>
    /// Typed keys for the game clock stats; each names the same stat as GameTimeEntity's string key.
    /// </summary>
    public static class GameTimeStatProperties
    {
        public static readonly StatKey<TimeSpan> GameTimeValue = new StatKey<TimeSpan>(GameTimeEntity.GameTimeValue);
    }
}
