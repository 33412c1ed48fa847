/*
 * Tests the command layer: a queue runs commands in order, waits out asynchronous ones and reports
 * progress, and a storage finds a registered command by type or by its Id. Each test gets a fresh
 * engine loop and a fresh container. The test and the commands it builds share that container's
 * single Log, so the log records the order of events.
 */
using System.Collections.Generic;
using CommandService;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class CommandServiceTests
    {
        /// <summary>
        /// Binding this distinct type AsSingle gives every resolution in one container the same
        /// list.
        /// </summary>
        public class Log : List<string>
        {
        }

        public class FirstCommand : Command
        {
            private readonly Log _log;
            public FirstCommand(Log log) => _log = log;
            public override string Id => nameof(FirstCommand);
            protected override void DoSync() => _log.Add("first");
        }

        public class AsyncCommand : Command
        {
            private readonly Log _log;
            public AsyncCommand(Log log) => _log = log;
            public override string Id => nameof(AsyncCommand);

            protected override async UniTask DoAsync()
            {
                _log.Add("async begins");
                await UniTask.Yield();
                _log.Add("async ends");
            }
        }

        public class LastCommand : Command
        {
            private readonly Log _log;
            public LastCommand(Log log) => _log = log;
            /// <summary>
            /// Unlike the other commands, this Id is not the class name, and the storage test
            /// executes the command by this string.
            /// </summary>
            public override string Id => "last_command";
            protected override void DoSync() => _log.Add("last");
        }

        private readonly DiContainer _container;
        private readonly Log _log;

        public CommandServiceTests()
        {
            EngineLoop.Reset();
            // As in Unity, the player loop that UniTask continues on is installed before any game code runs.
            EngineLoop.Start();
            _container = new DiContainer();
            _container.Bind<Log>().AsSingle();
            _log = _container.Resolve<Log>();
        }

        [Fact]
        public void QueueRunsItsCommandsInOrderAwaitingEachAndReportsProgress()
        {
            var queue = _container.Instantiate<CommandQueue>();
            queue.AddCommand<FirstCommand>();
            queue.AddCommand<AsyncCommand>();
            queue.AddCommand<LastCommand>();
            queue.ProgressUpdate += (_, args) => _log.Add($"progress {args.Progress:0.00}");
            queue.AllCommandsDone += (_, _) => _log.Add("done");

            queue.StartExecute();
            // StartExecute returns while the async command is suspended at its yield. By then the
            // first command and the one-of-three progress (1/3 formatted 0.00 is 0.33) are logged,
            // and nothing after them is.
            Assert.Equal(new[] { "first", "progress 0.33", "async begins" }, _log);

            // After frames are pumped until done, the progress values 2/3 → 0.67 and 3/3 → 1.00
            // follow the two remaining commands.
            Frames.Until(() => _log.Contains("done"));
            Assert.Equal(new[] { "first", "progress 0.33", "async begins", "async ends", "progress 0.67", "last", "progress 1.00", "done" }, _log);
        }

        [Fact]
        public void StorageFindsACommandByTypeAndById()
        {
            var storage = new CommandStorage();
            var command = _container.Instantiate<LastCommand>();
            storage.Register(command);

            Assert.Same(command, storage.Get<LastCommand>());
            Frames.Await(storage.Execute("last_command"));
            Assert.Equal(new[] { "last" }, _log);
        }
    }
}
