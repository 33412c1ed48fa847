using System;

namespace EntityService
{
    /// <summary>
    /// The one stored value of a key, shared by the stats of every type the key is read as.
    /// </summary>
    internal class StatCell
    {
        public object Value;
        public event Action Changed;

        public void Set(object value)
        {
            Value = value;
            Changed?.Invoke();
        }
    }
}
