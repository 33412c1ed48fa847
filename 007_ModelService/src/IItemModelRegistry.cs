namespace ModelService
{
    /// <summary>
    /// The side of an item storage that ModelStorage writes to, for a model type known only at run
    /// time.
    /// </summary>
    internal interface IItemModelRegistry
    {
        bool TryAdd(IItemModel model);
    }
}
