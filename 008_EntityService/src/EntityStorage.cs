using System;
using System.Collections.Generic;
using System.Linq;

namespace EntityService
{
    /// <summary>
    /// Registry of live entities, kept per registration type and within it by Guid, so an entity
    /// with a fixed Guid replaces the one registered before it under the same type.
    /// </summary>
    public class EntityStorage
    {
        private readonly Dictionary<Type, Dictionary<string, IEntity>> _entities = new Dictionary<Type, Dictionary<string, IEntity>>();

        /// <summary>
        /// Registers under the runtime type, not the static type the caller holds.
        /// </summary>
        public void RegisterEntity(IEntity entity)
        {
            RegisterEntityWithType(entity, entity.GetType());
        }

        public void RegisterEntityWithType(IEntity entity, Type type)
        {
            GetEntities(type)[entity.Guid] = entity;
        }

        /// <summary>
        /// Removes the entity under every type, since callers also use it on entities registered
        /// with an explicit type.
        /// </summary>
        public void UnRegisterEntity(IEntity entity)
        {
            foreach (var entities in _entities.Values)
            {
                entities.Remove(entity.Guid);
            }
        }

        public void UnRegisterEntityWithType(IEntity entity, Type type)
        {
            GetEntities(type).Remove(entity.Guid);
        }

        /// <summary>
        /// Throws when nothing is registered under T; guard optional lookups with HasByType.
        /// </summary>
        public T GetSingleByType<T>()
        {
            return (T) GetEntities(typeof(T)).Values.First();
        }

        public IEnumerable<T> GetByType<T>()
        {
            return GetEntities(typeof(T)).Values.Cast<T>();
        }

        public bool HasByType<T>()
        {
            return GetEntities(typeof(T)).Count > 0;
        }

        public bool HasByGuid(string guid)
        {
            return _entities.Values.Any(entities => entities.ContainsKey(guid));
        }

        /// <summary>
        /// Returns null when no entity has this Guid.
        /// </summary>
        public IEntity GetByGuid(string guid)
        {
            foreach (var entities in _entities.Values)
            {
                if (entities.TryGetValue(guid, out var entity))
                {
                    return entity;
                }
            }
            return null;
        }

        private Dictionary<string, IEntity> GetEntities(Type type)
        {
            if (!_entities.TryGetValue(type, out var entities))
            {
                entities = new Dictionary<string, IEntity>();
                _entities.Add(type, entities);
            }
            return entities;
        }
    }
}
