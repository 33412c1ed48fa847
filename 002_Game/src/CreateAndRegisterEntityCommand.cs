/*
 * Creates entities through the DI instantiator, initialises them and registers them in
 * EntityStorage. Teardown is tied to the caller's CompositeDisposable, so disposing it unregisters
 * each entity and disposes those that are IDisposable.
 */
using System;
using CommandService;
using EntityService;
using UniRx;
using Zenject;

namespace Game
{
    public class CreateAndRegisterEntityCommand : Command
    {
        private readonly EntityStorage _entityStorage;
        private readonly IInstantiator _instantiator;
        public override string Id => "CreateAndRegisterEntityCommand";

        public CreateAndRegisterEntityCommand(EntityStorage entityStorage, IInstantiator instantiator)
        {
            _entityStorage = entityStorage;
            _instantiator = instantiator;
        }
        
        /// <summary>
        /// The entity is registered under RegistrationT instead of T, so lookups by that type find
        /// it. This overload does not return the entity.
        /// </summary>
        public void AddSessionEntity<T, RegistrationT>(CompositeDisposable compositeDisposable) where T : IEntity
        {
            var entity = CreateAndPrepareEntity<T>(compositeDisposable);
            var registrationType = typeof(RegistrationT);
            _entityStorage.RegisterEntityWithType(entity, registrationType);

            compositeDisposable.Add(Disposable.Create(() => _entityStorage.UnRegisterEntityWithType(entity, registrationType)));
        }
        
        public IEntity AddSessionEntity<T>(CompositeDisposable compositeDisposable) where T : IEntity
        {
            var entity = CreateAndPrepareEntity<T>(compositeDisposable);
            _entityStorage.RegisterEntity(entity);

            compositeDisposable.Add(Disposable.Create(() => _entityStorage.UnRegisterEntity(entity)));
            return entity;
        }

        /// <summary>
        /// Init runs before registration, so an entity is initialised before it appears in storage.
        /// A disposable entity is added to the same composite as its unregistration.
        /// </summary>
        private T CreateAndPrepareEntity<T>(CompositeDisposable compositeDisposable)
        {
            var entity = _instantiator.Instantiate<T>();
            if (entity is IInitializableEntity initializableEntity)
                initializableEntity.Init();
            
            if (entity is IDisposable disposable)
                compositeDisposable.Add(disposable);
            
            return entity;
        }
    }
}
