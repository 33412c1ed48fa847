/*
 * Declares the single Dispose call through which a parent tears down each child.
 */
namespace InteractorService
{
    public interface IInteractor
    {
        void Dispose();
    }
}
