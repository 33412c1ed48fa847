using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Zenject;

namespace CommandService
{
    /// <summary>
    /// Runs its commands one after another in the order they were added, each to the end of its
    /// DoAsync before the next starts.
    /// </summary>
    public class CommandQueue
    {
        public class ProgressEventArgs : EventArgs
        {
            /// <summary>
            /// Share of the commands done so far, from 0 to 1.
            /// </summary>
            public float Progress { get; }

            public ProgressEventArgs(float progress)
            {
                Progress = progress;
            }
        }

        private readonly IInstantiator _instantiator;
        private readonly List<Command> _commands = new List<Command>();

        /// <summary>
        /// Raised after each command.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressUpdate;
        public event EventHandler AllCommandsDone;

        public CommandQueue(IInstantiator instantiator)
        {
            _instantiator = instantiator;
        }

        /// <summary>
        /// The command is created here, through the instantiator, not taken from the command storage.
        /// </summary>
        public void AddCommand<T>() where T : Command
        {
            _commands.Add(_instantiator.Instantiate<T>());
        }

        public void StartExecute()
        {
            Execute().Forget();
        }

        private async UniTaskVoid Execute()
        {
            for (var index = 0; index < _commands.Count; index++)
            {
                await _commands[index].Do();
                ProgressUpdate?.Invoke(this, new ProgressEventArgs((float) (index + 1) / _commands.Count));
            }
            AllCommandsDone?.Invoke(this, EventArgs.Empty);
        }
    }
}
