/*
 * Contract for keeping shared commands, getting one by type and running one by Id.
 */
using Cysharp.Threading.Tasks;

namespace CommandService
{
    public interface ICommandStorage
    {
        void Register(Command command);
        T Get<T>() where T : Command;
        UniTask Execute(string commandId);
    }
}
