using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace CommandService
{
    /// <summary>
    /// Holds one shared instance per command, found by its type or by its Id.
    /// </summary>
    public class CommandStorage : ICommandStorage
    {
        private readonly Dictionary<Type, Command> _commandsByType = new Dictionary<Type, Command>();
        private readonly Dictionary<string, Command> _commandsById = new Dictionary<string, Command>();

        /// <summary>
        /// Registers the command under its runtime type and its Id; a second command with either
        /// throws.
        /// </summary>
        public void Register(Command command)
        {
            _commandsByType.Add(command.GetType(), command);
            _commandsById.Add(command.Id, command);
        }

        public T Get<T>() where T : Command
        {
            return (T) _commandsByType[typeof(T)];
        }

        public UniTask Execute(string commandId)
        {
            return _commandsById[commandId].Do();
        }
    }
}
