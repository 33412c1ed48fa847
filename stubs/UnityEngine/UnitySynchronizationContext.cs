// Stand-in for UnityEngine.UnitySynchronizationContext: awaits on the frame thread resume in the frame loop, and what escapes them is logged.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private static readonly UnitySynchronizationContext Main = new UnitySynchronizationContext();
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> _posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        /// <summary>Makes the context current on the thread that runs the frames, as Unity does on its main thread.</summary>
        internal static void InitializeSynchronizationContext()
        {
            if (Current != Main)
                SetSynchronizationContext(Main);
        }

        public override void Post(SendOrPostCallback callback, object state) => _posted.Enqueue((callback, state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what was posted before this frame's turn; what those post runs on the next frame.</summary>
        internal static void ExecuteTasks()
        {
            for (var count = Main._posted.Count; count > 0 && Main._posted.TryDequeue(out var work); count--)
            {
                try
                {
                    work.Item1(work.Item2);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        internal static void Clear() => Main._posted.Clear();
    }
}
