// Replacement for Zenject's fluent binders: To, FromInstance, FromNewComponentOnNewGameObject, AsSingle, AsTransient, NonLazy.
using System;
using UnityEngine;

namespace Zenject
{
    internal class Binding
    {
        private readonly DiContainer _container;
        public Type ConcreteType;
        public object Instance;
        public bool HasInstance;
        public bool IsSingle;
        public bool OnNewGameObject;

        public Binding(DiContainer container, Type concreteType)
        {
            _container = container;
            ConcreteType = concreteType;
        }

        public object GetInstance()
        {
            if (HasInstance)
                return Instance;
            if (IsSingle)
                return _container.GetSingleton(ConcreteType, Create);
            return Create();
        }

        private object Create()
        {
            if (!OnNewGameObject)
                return _container.Instantiate(ConcreteType);
            var gameObject = new GameObject(ConcreteType.Name);
            gameObject.SetActive(false);
            var component = gameObject.AddComponent(ConcreteType);
            _container.Inject(component);
            gameObject.SetActive(true);
            return component;
        }

        public void NonLazy() => _container.AddNonLazy(this);
    }

    public class NonLazyBinder
    {
        internal readonly Binding Binding;

        internal NonLazyBinder(Binding binding) => Binding = binding;

        public void NonLazy() => Binding.NonLazy();
    }

    public class ScopeConcreteIdArgConditionCopyNonLazyBinder : NonLazyBinder
    {
        internal ScopeConcreteIdArgConditionCopyNonLazyBinder(Binding binding) : base(binding)
        {
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder AsSingle()
        {
            Binding.IsSingle = true;
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder AsTransient()
        {
            Binding.IsSingle = false;
            return this;
        }
    }

    public class FromBinderNonGeneric : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        internal FromBinderNonGeneric(Binding binding) : base(binding)
        {
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
        {
            Binding.OnNewGameObject = true;
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(object instance)
        {
            Binding.Instance = instance;
            Binding.HasInstance = true;
            return this;
        }
    }

    public class ConcreteIdBinderGeneric<TContract> : FromBinderNonGeneric
    {
        internal ConcreteIdBinderGeneric(Binding binding) : base(binding)
        {
        }

        public FromBinderNonGeneric To<TConcrete>() where TConcrete : TContract
        {
            Binding.ConcreteType = typeof(TConcrete);
            return this;
        }
    }
}
