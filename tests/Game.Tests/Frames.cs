/*
 * Steps engine frames until a condition holds, failing the test past a frame cap, and so runs
 * UniTasks to completion.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Steps the engine stand-in's frames, as Unity would run them, until the work under test is done.</summary>
    public static class Frames
    {
        public static void Until(Func<bool> done, int maxFrames = 600)
        {
            // done is checked before each step, so a condition already true steps no frames.
            for (var frame = 0; frame < maxFrames && !done(); frame++)
                EngineLoop.Step();
            Assert.True(done(), $"not done after {maxFrames} frames");
        }

        public static void Await(UniTask task)
        {
            Until(() => task.Status != UniTaskStatus.Pending);
            // GetResult rethrows a faulted or canceled task's exception into the test.
            task.GetAwaiter().GetResult();
        }

        public static T Await<T>(UniTask<T> task)
        {
            Until(() => task.Status != UniTaskStatus.Pending);
            return task.GetAwaiter().GetResult();
        }
    }
}
