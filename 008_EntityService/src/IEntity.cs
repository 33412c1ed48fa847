/*
 * Every entity has a Guid, the key EntityStorage files it under within each type.
 */
namespace EntityService
{
    public interface IEntity
    {
        string Guid { get; }
    }
}
