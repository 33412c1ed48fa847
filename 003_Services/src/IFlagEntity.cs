/*
 * Marker interface with no members whose implementing types serve as flag keys.
 */
namespace Services
{
    public interface IFlagEntity {}
}
