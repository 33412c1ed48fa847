namespace StateMachineService
{
    /// <summary>
    /// A trigger is matched by its key, not by reference: every fire builds a new one.
    /// </summary>
    public class SMTrigger
    {
        public readonly string Key;

        public SMTrigger(string key)
        {
            Key = key;
        }
    }
}
