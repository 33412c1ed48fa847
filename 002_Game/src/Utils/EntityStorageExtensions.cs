/*
 * Registers an entity in an EntityStorage and returns an IDisposable whose Dispose unregisters it
 * again. This lets callers tie the registration to a disposable lifetime, such as a UniRx
 * subscription bag.
 */
using System;
using EntityService;
using UniRx;

namespace Game.Utils
{
    public static class EntityStorageExtensions
    {
        public static IDisposable RegisterTemporalEntity<T>(this EntityStorage entityStorage, T entity) where T : IEntity
        {
            entityStorage.RegisterEntity(entity);
            return Disposable.Create(() => entityStorage.UnRegisterEntity(entity));
        }
        
        public static IDisposable RegisterTemporalEntityAsType<T, RegisterT>(this EntityStorage entityStorage, T entity)
            where T : IEntity
            where RegisterT : IEntity
        {
            // The registration type is captured once, so the unregister call later uses exactly
            // the type the entity was registered under.
            Type type = typeof(RegisterT);
            entityStorage.RegisterEntityWithType(entity, type);
            return Disposable.Create(() => entityStorage.UnRegisterEntityWithType(entity, type));
        }
    }
}
