using System;
using System.Collections.Generic;

namespace EntityService
{
    /// <summary>
    /// A typed view of a key's value. A value stored as another type is converted on read, so a
    /// currency kept as float can also be read and added to as int.
    /// </summary>
    public class Stat<T>
    {
        private readonly StatCell _cell;

        internal Stat(StatCell cell)
        {
            _cell = cell;
            _cell.Changed += () => OnValueChange?.Invoke(new StatChangeData<T>(Value));
        }

        /// <summary>
        /// Fires only when the value changes, not on subscribe.
        /// </summary>
        public event Action<StatChangeData<T>> OnValueChange;

        public T Value => _cell.Value is T value ? value : (T) Convert.ChangeType(_cell.Value, typeof(T));

        public void Set(T value)
        {
            if (EqualityComparer<T>.Default.Equals(Value, value))
            {
                return;
            }
            _cell.Set(value);
        }

        /// <summary>
        /// For int and float stats.
        /// </summary>
        public void Add(T delta)
        {
            Set((T) Convert.ChangeType(Convert.ToDouble(Value) + Convert.ToDouble(delta), typeof(T)));
        }
    }
}
