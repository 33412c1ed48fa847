/*
 * Entity for a scene object, with a transform, a grid position and a Guid supplied by the caller.
 */
using EntityService;
using UniRx;
using UnityEngine;

namespace Game
{
    public class SceneEntity : IEntity
    {
        public UnityEngine.Transform Transform;
        public Vector2Int GridPosition;
        public ReactiveCommand OnDisposeCommand;
        private readonly string _guid;
        public string Guid => _guid;
        public CompositeDisposable LifecycleObject = new CompositeDisposable();

        public SceneEntity(string guid)
        {
            _guid = guid;
        }
        
        /// <summary>
        /// Runs OnDisposeCommand, if one was assigned, before disposing LifecycleObject, so its
        /// subscribers act while lifecycle subscriptions are still alive. An override skips both
        /// steps unless it calls base.
        /// </summary>
        public virtual void Dispose()
        {
            OnDisposeCommand?.Execute();
            LifecycleObject?.Dispose();
        }
    }
}
