/*
 * Creates scene entities. Each gets a backing GameObject, a dispose command and registration in
 * EntityStorage. Running the entity's OnDisposeCommand unregisters it and destroys the GameObject.
 * Subclasses reuse PrepareEntityData and RegisterEntity for their own entity types.
 */
using System;
using UniRx;
using EntityService;
using UnityEngine;

namespace Game
{
    public class SceneEntityBuilder
    {
        protected readonly EntityStorage EntityStorage;

        public SceneEntityBuilder(EntityStorage entityStorage)
        {
            EntityStorage = entityStorage;
        }

        public virtual SceneEntity Build(string guid, string entityName = null)
        {
            var sceneEntity = new SceneEntity(guid);
            PrepareEntityData(sceneEntity, entityName);
            RegisterEntity(sceneEntity);
            return sceneEntity;
        }

        protected void PrepareEntityData<T>(T instance, string entityName = null) where T : SceneEntity
        {
            // With no name given, the GameObject is named after the type's full name plus the
            // guid. For example, SceneEntity with guid "abc" gives "Game.SceneEntityabc".
            var gameObject = new GameObject(string.IsNullOrEmpty(entityName) ? typeof(T) + instance.Guid : entityName);
            instance.Transform = gameObject.transform;
            // The command is added to LifecycleObject, so it is disposed together with the entity.
            instance.OnDisposeCommand = new ReactiveCommand().AddTo(instance.LifecycleObject);
            instance.OnDisposeCommand.Subscribe(_ => OnSceneEntityDispose(instance));
        }

        protected void RegisterEntity<T>(T entity) where T : SceneEntity
        {
            // Registered under the base SceneEntity type and added to EntitiesList<SceneEntity>,
            // even for subclasses, until the entity's LifecycleObject is disposed.
            EntityStorage.RegisterEntityWithType(entity, typeof(SceneEntity));
            AddToEntitiesList<SceneEntity>(entity).AddTo(entity.LifecycleObject);
        }

        private void OnSceneEntityDispose(SceneEntity sceneEntity)
        {
            EntityStorage.UnRegisterEntity(sceneEntity);
            UnityEngine.Object.Destroy(sceneEntity.Transform.gameObject);
        }
        
        /// <summary>
        /// An EntitiesList&lt;T&gt; must already be registered. RegisterEntity ties the returned
        /// handle to the entity's lifecycle.
        /// </summary>
        protected IDisposable AddToEntitiesList<T>(T instance) where T : SceneEntity =>
            EntityStorage.GetSingleByType<EntitiesList<T>>().AddElement(instance);
    }
}
