using System;
using System.IO;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does Unity's part: sets the data folder, creates the scene, then runs frames until the game quits or the
    /// given number of frames has run. Debug.Log prints to standard output.
    /// Usage: dotnet run --project example -- [--frames N] [--data FOLDER]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var frames = int.MaxValue;
            Application.persistentDataPath = Path.Combine(Environment.CurrentDirectory, "PersistentData");
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--frames")
                    frames = int.Parse(args[i + 1]);
                else if (args[i] == "--data")
                    Application.persistentDataPath = Path.GetFullPath(args[i + 1]);
            }

            GameScene.Create();
            EngineLoop.Step(frames);
            Debug.Log($"Stopped after {Time.frameCount} frames.");
        }
    }
}
