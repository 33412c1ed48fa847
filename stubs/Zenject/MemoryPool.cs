// Replacement for Zenject's factories and MonoBehaviour pools: a pool fills itself on first use from a prefab
// (injecting every component of each copy) under a group object; spawn activates the item and calls OnSpawned, despawn calls
// OnDespawned, deactivates it and puts it back under the group.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public interface IMemoryPool
    {
        void Despawn(object item);
    }

    public interface IPoolable<TParam1>
    {
        void OnSpawned(TParam1 p1);
        void OnDespawned();
    }

    public interface IPoolable<TParam1, TParam2>
    {
        void OnSpawned(TParam1 p1, TParam2 p2);
        void OnDespawned();
    }

    public class MemoryPoolInitialSizeMaxSizeBinder<TContract>
    {
        internal int InitialSize;
        internal Object Prefab;
        internal string GroupName;

        public MemoryPoolInitialSizeMaxSizeBinder<TContract> WithInitialSize(int size)
        {
            InitialSize = size;
            return this;
        }

        public MemoryPoolInitialSizeMaxSizeBinder<TContract> FromComponentInNewPrefab(Object prefab)
        {
            Prefab = prefab;
            return this;
        }

        public MemoryPoolInitialSizeMaxSizeBinder<TContract> UnderTransformGroup(string group)
        {
            GroupName = group;
            return this;
        }
    }

    public abstract class MonoMemoryPoolBase<TValue> : IMemoryPool where TValue : Component
    {
        private readonly Stack<TValue> _inactive = new Stack<TValue>();
        private DiContainer _container;
        private MemoryPoolInitialSizeMaxSizeBinder<TValue> _settings;
        private Transform _group;

        internal void Configure(DiContainer container, MemoryPoolInitialSizeMaxSizeBinder<TValue> settings)
        {
            _container = container;
            _settings = settings;
        }

        private TValue Create()
        {
            var prefab = _settings.Prefab is Component component ? component.gameObject : (GameObject)_settings.Prefab;
            var item = _container.InstantiatePrefab(prefab, _group).GetComponent<TValue>();
            item.gameObject.SetActive(false);
            return item;
        }

        /// <summary>The pool fills to its initial size on first use, as Zenject's does once its factory is resolved.</summary>
        protected TValue SpawnItem()
        {
            if (_group == null)
            {
                _group = _container.TransformGroup(_settings.GroupName);
                for (var i = 0; i < _settings.InitialSize; i++)
                    _inactive.Push(Create());
            }
            var item = _inactive.Count > 0 ? _inactive.Pop() : Create();
            item.gameObject.SetActive(true);
            return item;
        }

        public void Despawn(object item)
        {
            // No check for an item despawned twice, which Zenject rejects; here it would sit in
            // the stack twice and go to two spawns.
            var value = (TValue)item;
            OnDespawned(value);
            value.gameObject.SetActive(false);
            if (value.transform.parent != _group)
                value.transform.SetParent(_group, false);
            _inactive.Push(value);
        }

        protected abstract void OnDespawned(TValue item);
    }

    public class MonoPoolableMemoryPool<TParam1, TValue> : MonoMemoryPoolBase<TValue>
        where TValue : Component, IPoolable<TParam1>
    {
        public TValue Spawn(TParam1 p1)
        {
            var item = SpawnItem();
            item.OnSpawned(p1);
            return item;
        }

        protected override void OnDespawned(TValue item) => item.OnDespawned();
    }

    public class MonoPoolableMemoryPool<TParam1, TParam2, TValue> : MonoMemoryPoolBase<TValue>
        where TValue : Component, IPoolable<TParam1, TParam2>
    {
        public TValue Spawn(TParam1 p1, TParam2 p2)
        {
            var item = SpawnItem();
            item.OnSpawned(p1, p2);
            return item;
        }

        protected override void OnDespawned(TValue item) => item.OnDespawned();
    }

    public class PlaceholderFactory<TValue>
    {
        internal Func<TValue> Spawn;

        public TValue Create() => Spawn();
    }

    public class PlaceholderFactory<TParam1, TValue>
    {
        internal Func<TParam1, TValue> Spawn;

        public TValue Create(TParam1 protocol) => Spawn(protocol);
    }

    public class FactoryToChoiceIdBinder<TContract, TFactory> where TFactory : PlaceholderFactory<TContract>, new()
    {
        private readonly DiContainer _container;

        internal FactoryToChoiceIdBinder(DiContainer container) => _container = container;

        public void FromPoolableMemoryPool<TValue, TMemoryPool>(Action<MemoryPoolInitialSizeMaxSizeBinder<TValue>> configure)
            where TValue : Component, TContract, IPoolable<IMemoryPool>
            where TMemoryPool : MonoPoolableMemoryPool<IMemoryPool, TValue>, new()
        {
            var settings = new MemoryPoolInitialSizeMaxSizeBinder<TValue>();
            configure(settings);
            var pool = new TMemoryPool();
            pool.Configure(_container, settings);
            _container.Bind<TFactory>().FromInstance(new TFactory { Spawn = () => pool.Spawn(pool) });
        }
    }

    public class FactoryToChoiceIdBinder<TParam1, TContract, TFactory> where TFactory : PlaceholderFactory<TParam1, TContract>, new()
    {
        private readonly DiContainer _container;

        internal FactoryToChoiceIdBinder(DiContainer container) => _container = container;

        public void FromPoolableMemoryPool<TParam, TValue, TMemoryPool>(Action<MemoryPoolInitialSizeMaxSizeBinder<TValue>> configure)
            where TValue : Component, TContract, IPoolable<TParam1, IMemoryPool>
            where TMemoryPool : MonoPoolableMemoryPool<TParam1, IMemoryPool, TValue>, new()
        {
            var settings = new MemoryPoolInitialSizeMaxSizeBinder<TValue>();
            configure(settings);
            var pool = new TMemoryPool();
            pool.Configure(_container, settings);
            _container.Bind<TFactory>().FromInstance(new TFactory { Spawn = param => pool.Spawn(param, pool) });
        }
    }
}
