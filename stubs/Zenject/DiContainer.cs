// Replacement for Zenject's DiContainer: bindings by contract type with a parent container, constructor injection with
// extra arguments matched by type, then [Inject] methods (base classes first, private ones too).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InjectAttribute : Attribute
    {
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }

    public interface IInstantiator
    {
        T Instantiate<T>();
        T Instantiate<T>(IEnumerable<object> extraArgs);
        object Instantiate(Type concreteType);
        object Instantiate(Type concreteType, IEnumerable<object> extraArgs);
    }

    public class DiContainer : IInstantiator
    {
        private readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        private readonly List<Binding> _nonLazy = new List<Binding>();
        private readonly Dictionary<string, Transform> _groups = new Dictionary<string, Transform>();
        private TickableManager _tickableManager;

        public DiContainer()
        {
        }

        public DiContainer(DiContainer parentContainer) => ParentContainer = parentContainer;

        public DiContainer ParentContainer { get; }

        /// <summary>While installing, NonLazy bindings wait for the end of the install; afterwards they resolve at once.</summary>
        internal bool IsInstalling;

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>() => new ConcreteIdBinderGeneric<TContract>(AddBinding(typeof(TContract)));

        /// <summary>Binds the type under itself and every interface it implements.</summary>
        public FromBinderNonGeneric BindInterfacesAndSelfTo<T>() =>
            new FromBinderNonGeneric(AddBinding(new[] { typeof(T) }.Concat(typeof(T).GetInterfaces()).ToArray()));

        public FactoryToChoiceIdBinder<TContract, TFactory> BindFactory<TContract, TFactory>()
            where TFactory : PlaceholderFactory<TContract>, new() => new FactoryToChoiceIdBinder<TContract, TFactory>(this);

        public FactoryToChoiceIdBinder<TParam1, TContract, TFactory> BindFactory<TParam1, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TContract>, new() => new FactoryToChoiceIdBinder<TParam1, TContract, TFactory>(this);

        /// <summary>
        /// Copies the prefab under the parent and calls the [Inject] methods of every component of the copy before
        /// any of them wakes up.
        /// </summary>
        public GameObject InstantiatePrefab(GameObject prefab, Transform parentTransform)
        {
            var wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            var instance = Object.Instantiate(prefab, parentTransform);
            prefab.SetActive(wasActive);
            foreach (var component in instance.GetComponentsInChildren<MonoBehaviour>(true))
                Inject(component);
            instance.SetActive(wasActive);
            return instance;
        }

        internal Transform TransformGroup(string name)
        {
            if (!_groups.TryGetValue(name, out var group) || group == null)
                _groups[name] = group = new GameObject(name).transform;
            return group;
        }

        internal Binding AddBinding(params Type[] contracts)
        {
            var binding = new Binding(this, contracts[0]);
            foreach (var contract in contracts)
            {
                if (!_bindings.TryGetValue(contract, out var list))
                    _bindings[contract] = list = new List<Binding>();
                list.Add(binding);
            }
            return binding;
        }

        internal void AddNonLazy(Binding binding)
        {
            if (IsInstalling)
                _nonLazy.Add(binding);
            else
                binding.GetInstance();
        }

        internal void ResolveNonLazy()
        {
            IsInstalling = false;
            foreach (var binding in _nonLazy.ToArray())
                binding.GetInstance();
            _nonLazy.Clear();
        }

        public TContract Resolve<TContract>() => (TContract)Resolve(typeof(TContract));

        public object Resolve(Type contractType) =>
            TryResolve(contractType, out var instance) ? instance : throw new ZenjectException($"Unable to resolve '{contractType}'.");

        private bool TryResolve(Type contractType, out object instance)
        {
            if (_bindings.TryGetValue(contractType, out var list))
            {
                // The last binding for a contract wins here; Zenject instead throws when a single
                // instance is asked for and several bindings match.
                instance = list[list.Count - 1].GetInstance();
                return true;
            }
            if (contractType == typeof(DiContainer) || contractType == typeof(IInstantiator))
            {
                instance = this;
                return true;
            }
            // Each container that is asked builds its own TickableManager, and with it a new
            // Kernel object, which ticks only what is passed to Add; in Zenject the context's
            // TickableManager picks up every bound ITickable by itself.
            if (contractType == typeof(TickableManager))
            {
                instance = _tickableManager ??= new TickableManager();
                return true;
            }
            instance = null;
            return ParentContainer != null && ParentContainer.TryResolve(contractType, out instance);
        }

        internal object GetSingleton(Type concreteType, Func<object> create)
        {
            if (!_singletons.TryGetValue(concreteType, out var instance))
                _singletons[concreteType] = instance = create();
            return instance;
        }

        public T Instantiate<T>() => (T)Instantiate(typeof(T), Array.Empty<object>());

        public T Instantiate<T>(IEnumerable<object> extraArgs) => (T)Instantiate(typeof(T), extraArgs);

        public object Instantiate(Type concreteType) => Instantiate(concreteType, Array.Empty<object>());

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs)
        {
            var args = extraArgs.ToList();
            var constructor = concreteType.GetConstructors().OrderByDescending(c => c.GetCustomAttribute<InjectAttribute>() != null).FirstOrDefault()
                ?? concreteType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault()
                ?? throw new ZenjectException($"'{concreteType}' has no constructor to instantiate.");
            var instance = constructor.Invoke(constructor.GetParameters().Select(parameter => ResolveParameter(parameter, args)).ToArray());
            InjectMethods(instance, args);
            if (args.Count > 0)
                throw new ZenjectException($"Unused extra arguments for '{concreteType}': {string.Join(", ", args)}");
            return instance;
        }

        /// <summary>Calls the [Inject] methods of an existing object, as Zenject does for scene and prefab components.</summary>
        public void Inject(object injectable) => InjectMethods(injectable, new List<object>());

        /// <summary>
        /// Only [Inject] methods are called here: fields and properties marked [Inject] stay unset,
        /// though the attribute allows them and Zenject fills them.
        /// </summary>
        private void InjectMethods(object instance, List<object> args)
        {
            var hierarchy = new List<Type>();
            for (var type = instance.GetType(); type != null && type != typeof(object); type = type.BaseType)
                hierarchy.Insert(0, type);
            foreach (var method in hierarchy.SelectMany(type => type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                if (method.GetCustomAttribute<InjectAttribute>() != null)
                    method.Invoke(instance, method.GetParameters().Select(parameter => ResolveParameter(parameter, args)).ToArray());
        }

        private object ResolveParameter(ParameterInfo parameter, List<object> args)
        {
            var extra = args.FirstOrDefault(arg => parameter.ParameterType.IsInstanceOfType(arg));
            if (extra != null)
            {
                args.Remove(extra);
                return extra;
            }
            if (TryResolve(parameter.ParameterType, out var instance))
                return instance;
            if (parameter.HasDefaultValue)
                return parameter.DefaultValue;
            throw new ZenjectException($"Unable to resolve '{parameter.ParameterType}' for parameter '{parameter.Name}' of '{parameter.Member.DeclaringType}'.");
        }
    }
}
