namespace EntityService
{
    /// <summary>
    /// A stat key that carries its value type, so Get and Set through it need no type argument.
    /// It names the same stat as the plain string key.
    /// </summary>
    public class StatKey<T>
    {
        public readonly string Name;

        public StatKey(string name)
        {
            Name = name;
        }
    }
}
