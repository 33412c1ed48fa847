/*
 * Contract for a machine that takes states, switches to one by type, and clears.
 */
namespace StateMachineService
{
    public interface IStateMachine
    {
        void Add<T>(T state) where T : IState;
        void Change<T>() where T : IState;
        void Clear();
    }
}
