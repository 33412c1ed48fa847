// Stand-in for the Unity engine's main loop. Not a Unity API: the host (the example or a test) calls Step() for each
// frame. A frame advances Time by 1/60 s (scaled by Time.timeScale) and runs the PlayerLoop systems in order:
// FixedUpdate, the input update, Start and Update, coroutines, awaits' continuations, LateUpdate, end-of-frame coroutines,
// then deferred Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.LowLevel;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;

        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<Component> _behaviours = new List<Component>();
        private static readonly HashSet<Component> _behaviourSet = new HashSet<Component>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<Action> _scheduled = new List<Action>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool _started;

        private static readonly RuntimeInitializeLoadType[] LoadOrder =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad,
            RuntimeInitializeLoadType.AfterSceneLoad
        };

        internal static IEnumerable<GameObject> GameObjects => _gameObjects.ToArray();

        /// <summary>Set by Application.Quit; the host stops stepping frames.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods once, as Unity does before the first scene loads.</summary>
        public static void Start()
        {
            UnitySynchronizationContext.InitializeSynchronizationContext();
            if (_started)
                return;
            _started = true;
            AppDomain.CurrentDomain.AssemblyLoad += (_, args) => RunInitializeMethods(new[] { args.LoadedAssembly });
            RunInitializeMethods(AppDomain.CurrentDomain.GetAssemblies());
        }

        private static void RunInitializeMethods(IEnumerable<Assembly> assemblies)
        {
            // Every method of every load type runs here back to back on the first Start, ordered
            // by LoadOrder, whereas Unity calls each load type's methods at its own stage of
            // startup.
            var methods = assemblies
                .Where(assembly => assembly == typeof(EngineLoop).Assembly || assembly.GetReferencedAssemblies().Any(name => name.Name == "UnityEngine"))
                .SelectMany(assembly => SafeTypes(assembly))
                .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(method => (method, attribute: method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(pair => pair.attribute != null && !pair.method.ContainsGenericParameters)
                .OrderBy(pair => Array.IndexOf(LoadOrder, pair.attribute.loadType))
                .ToList();
            foreach (var (method, _) in methods)
                method.Invoke(null, null);
        }

        public static void Step()
        {
            Start();
            Time.Advance();
            Run(LowLevel.PlayerLoop.GetCurrentPlayerLoop());
        }

        public static void Step(int frames)
        {
            for (var i = 0; i < frames && !QuitRequested; i++)
                Step();
        }

        /// <summary>Destroys every object and clears the loop's state, so that each test starts from an empty scene.</summary>
        public static void Reset()
        {
            foreach (var go in _gameObjects.ToArray())
                if (go.transform.parent == null)
                    go.DestroyNow();
            _gameObjects.Clear();
            _behaviours.Clear();
            _behaviourSet.Clear();
            _coroutines.Clear();
            _destroyQueue.Clear();
            _scheduled.Clear();
            UnitySynchronizationContext.Clear();
            QuitRequested = false;
            Time.Reset();
            InputSystem.InputAction.ResetAll();
            Start();
        }

        private static void Run(PlayerLoopSystem system)
        {
            system.updateDelegate?.Invoke();
            if (system.subSystemList == null)
                return;
            foreach (var subSystem in system.subSystemList)
                Run(subSystem);
        }

        internal static void Register(GameObject go)
        {
            Start();
            _gameObjects.Add(go);
        }

        internal static void Unregister(GameObject go) => _gameObjects.Remove(go);

        internal static void AddBehaviour(Component component)
        {
            if (_behaviourSet.Add(component))
                _behaviours.Add(component);
        }

        internal static void QueueDestroy(Object obj) => _destroyQueue.Add(obj);

        /// <summary>Runs the work at the next frame's EarlyUpdate, where Unity finishes asynchronous loads.</summary>
        internal static void Schedule(Action work) => _scheduled.Add(work);

        internal static void RunScheduled()
        {
            var scheduled = _scheduled.ToArray();
            _scheduled.Clear();
            foreach (var work in scheduled)
            {
                try
                {
                    work();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>Finds a loaded type by its short name, as Unity's asset types are named in the data files.</summary>
        internal static Type FindType(string name, Type baseType)
        {
            if (!_types.TryGetValue(name, out var found))
                _types[name] = found = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                    .FirstOrDefault(type => type.Name == name && baseType.IsAssignableFrom(type));
            return found;
        }

        internal static Type FindConcreteType(Type abstractType) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                .FirstOrDefault(type => !type.IsAbstract && abstractType.IsAssignableFrom(type));

        /// <summary>
        /// Each call sends FixedUpdate once and has no fixed-timestep catch-up, whereas Unity calls
        /// FixedUpdate zero or more times per frame to keep its fixed step.
        /// </summary>
        internal static void RunFixedUpdate() => SendToRunning("FixedUpdate");

        internal static void RunUpdate()
        {
            foreach (var behaviour in RunningBehaviours())
            {
                if (behaviour.Started || !behaviour.Running)
                    continue;
                behaviour.Started = true;
                behaviour.Send("Start");
            }
            SendToRunning("Update");
        }

        internal static void RunLateUpdate() => SendToRunning("LateUpdate");

        internal static void RunCoroutines() => ResumeCoroutines(false);

        internal static void RunEndOfFrame()
        {
            ResumeCoroutines(true);
            var queue = _destroyQueue.ToArray();
            _destroyQueue.Clear();
            foreach (var obj in queue)
                obj.DestroyNow();
            _behaviours.RemoveAll(behaviour => behaviour.IsDestroyed && _behaviourSet.Remove(behaviour));
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, System.Collections.IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutine.Advance();
            if (!coroutine.Done)
                _coroutines.Add(coroutine);
            return coroutine;
        }


        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in _coroutines.ToArray())
            {
                if (coroutine.Owner == null || !coroutine.Owner.gameObject.activeInHierarchy)
                    coroutine.Stop();
                if (coroutine.Done || (coroutine.Waiting is WaitForEndOfFrame) != endOfFrame)
                    continue;
                if (!endOfFrame && coroutine.YieldFrame == Time.frameCount)
                    continue;
                if (coroutine.Waiting is WaitForSeconds && Time.time < coroutine.ResumeTime)
                    continue;
                if (coroutine.Waiting is Coroutine inner && !inner.Done)
                    continue;
                coroutine.Advance();
            }
            _coroutines.RemoveAll(coroutine => coroutine.Done);
        }

        private static Component[] RunningBehaviours() => _behaviours.Where(behaviour => behaviour.Running).ToArray();

        private static void SendToRunning(string message)
        {
            foreach (var behaviour in RunningBehaviours())
                if (behaviour.Running && (behaviour.Started || message == "FixedUpdate"))
                    behaviour.Send(message);
        }

        /// <summary>Calls the message method of that name that the component's class, or a base class, declares.</summary>
        internal static void Send(Component component, string message)
        {
            var type = component.GetType();
            if (!_messages.TryGetValue((type, message), out var method))
            {
                for (var current = type; method == null && current != typeof(MonoBehaviour) && current != null; current = current.BaseType)
                    method = current.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _messages[(type, message)] = method;
            }
            if (method == null)
                return;
            try
            {
                // The return value is dropped, so an IEnumerator Start or other coroutine message
                // runs none of its body here, whereas Unity starts such a Start as a coroutine.
                method.Invoke(component, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(type => type != null);
            }
        }
    }
}
