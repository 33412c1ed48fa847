namespace ModelService
{
    /// <summary>
    /// All models of one type, keyed by Id.
    /// </summary>
    public interface IItemModelStorage<T> where T : IItemModel
    {
        /// <summary>
        /// A missing id gives the default model: the game asks every modular structure for its
        /// production row, and only producers have one.
        /// </summary>
        T Get(string id);
        bool HasKey(string id);

        /// <summary>
        /// In the order the models were registered; empty if there are none.
        /// </summary>
        T[] GetAll();
    }
}
