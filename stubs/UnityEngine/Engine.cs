// Stand-in for the Unity engine's static services: Time (driven by EngineLoop), Application, Debug (standard output)
// and the attributes that game and library code put on their members.
using System;

namespace UnityEngine
{
    public static class Time
    {
        private static float _timeScale = 1f;

        public static float timeScale
        {
            get => _timeScale;
            set => _timeScale = value;
        }

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Unity gives real wall-clock seconds here; this stub returns the sum of fixed frame
        /// steps, however long frames really take.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// Unity's fixedDeltaTime is a settable step that timeScale leaves unchanged; here it is
        /// read-only and equals one frame scaled by timeScale.
        /// </summary>
        public static float fixedDeltaTime => EngineLoop.FrameTime * _timeScale;
        public static float fixedTime => time;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            // Every frame lasts exactly EngineLoop.FrameTime, whereas Unity measures each frame's
            // real duration.
            unscaledDeltaTime = EngineLoop.FrameTime;
            deltaTime = EngineLoop.FrameTime * _timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }

        internal static void Reset()
        {
            _timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
        }
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(Environment.CurrentDirectory, "PersistentData");
        public static string dataPath => AppContext.BaseDirectory;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; }

        public static void Quit() => EngineLoop.QuitRequested = true;
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;

        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);
        public static void LogAssertion(object message) => Console.WriteLine("Assertion: " + message);
        public static void LogException(Exception exception, Object context = null) => Console.WriteLine("Exception: " + exception);
    }

    public enum RuntimeInitializeLoadType
    {
        SubsystemRegistration = 4,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        BeforeSceneLoad = 1,
        AfterSceneLoad = 0
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad)
        {
        }

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;

        public RuntimeInitializeLoadType loadType { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ExecuteAlways : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute
    {
    }
}
