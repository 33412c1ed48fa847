using System;
using System.Collections.Generic;

namespace EntityService
{
    /// <summary>
    /// An entity's stats by key. Each key holds one value; reading it as another type gives a
    /// converting view of that same value.
    /// </summary>
    public class EntityStats
    {
        private readonly Dictionary<string, StatCell> _cells = new Dictionary<string, StatCell>();
        private readonly Dictionary<(string, Type), object> _stats = new Dictionary<(string, Type), object>();

        /// <summary>
        /// Get-or-create: a missing key starts at defaultValue. A key and type always give the
        /// same Stat, so a handler added through one Get can be removed through another.
        /// </summary>
        public Stat<T> Get<T>(string key, T defaultValue = default)
        {
            if (_stats.TryGetValue((key, typeof(T)), out var stat))
            {
                return (Stat<T>) stat;
            }

            if (!_cells.TryGetValue(key, out var cell))
            {
                cell = new StatCell { Value = defaultValue };
                _cells.Add(key, cell);
            }

            var created = new Stat<T>(cell);
            _stats.Add((key, typeof(T)), created);
            return created;
        }

        public Stat<T> Get<T>(StatKey<T> key)
        {
            return Get<T>(key.Name);
        }

        public void Set<T>(string key, T value)
        {
            Get(key, value).Set(value);
        }

        public void Set<T>(StatKey<T> key, T value)
        {
            Set(key.Name, value);
        }
    }
}
