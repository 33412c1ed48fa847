/*
 * On every fixed tick, converts the world position of each tracked scene entity into grid
 * coordinates and stores them on the entity. Entities join and leave the tracked set through the
 * add and remove events of the scene-entity list that Init subscribes to. Structures are never
 * tracked, so their GridPosition is not written here. Init must run before ticking, since it
 * fetches the conversion command and the scene location.
 */
using System.Collections.Generic;
using CommandService;
using EntityService;
using UnityEngine;
using UniRx;
using Zenject;

namespace Game.Systems
{
    public class CellDefineSystem : FixedTickSystem, IFixedTickable
    {
        private readonly EntityStorage _entityStorage;
        private readonly ICommandStorage _commandStorage;
        private DefineGridCoordinatesCommand _defineCellCommand;
        private SceneLocationEntity _scene;
        /// <summary>
        /// A HashSet, so an entity reported as added twice is still updated only once per tick.
        /// </summary>
        private readonly HashSet<SceneEntity> _dynamicEntities = new HashSet<SceneEntity>();

        public CellDefineSystem(TickableManager tickableManager, EntityStorage entityStorage, ICommandStorage commandStorage) : base(tickableManager)
        {
            _entityStorage = entityStorage;
            _commandStorage = commandStorage;
        }

        public override void Init()
        {
            base.Init();
            _defineCellCommand = _commandStorage.Get<DefineGridCoordinatesCommand>();
            _scene = _entityStorage.GetSingleByType<SceneLocationEntity>();
            var sceneEntities = _entityStorage.GetSingleByType<EntitiesList<SceneEntity>>();
            sceneEntities.OnElementAdded.Subscribe(OnSceneEntityCreated).AddTo(CompositeDisposable);
            sceneEntities.OnElementRemoved.Subscribe(OnSceneEntityDestroyed).AddTo(CompositeDisposable);
        }

        public override void FixedTick()
        {
            foreach (var entity in _dynamicEntities)
            {
                var worldPosition = entity.Transform.position;
                // The scene location is passed by readonly reference; the result overwrites
                // GridPosition on every tick.
                entity.GridPosition = _defineCellCommand.WorldToGridPosition(in _scene, worldPosition);
            }
        }

        public override void Dispose()
        {
            // The set is emptied before base disposal unregisters from fixed ticks and ends the
            // list subscriptions.
            _dynamicEntities.Clear();
            base.Dispose();
        }

        private void OnSceneEntityCreated(SceneEntity entity)
        {
            // Structures are filtered out on both add and remove, so the set only ever holds
            // non-structure entities.
            if (entity is StructureEntity)
            {
                return;
            }

            _dynamicEntities.Add(entity);
        }

        private void OnSceneEntityDestroyed(SceneEntity entity)
        {
            if (entity is StructureEntity)
            {
                return;
            }

            _dynamicEntities.Remove(entity);
        }
    }
}
