/*
 * Every model has a string Id, which its item storage keys it by.
 */
namespace ModelService
{
    public interface IItemModel
    {
        string Id { get; }
    }
}
