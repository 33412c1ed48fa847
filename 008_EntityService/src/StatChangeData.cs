/*
 * Carries a stat's new value to its change listeners.
 */
namespace EntityService
{
    public readonly struct StatChangeData<T>
    {
        public readonly T NewValue;

        public StatChangeData(T newValue)
        {
            NewValue = newValue;
        }
    }
}
