/*
 * Obsolete state that builds a reactive view protocol for a unit from its stored model id and
 * position, and stores it under the view key. The composite disposable is cleared on both entry
 * and exit.
 */
using EntityService;
using ModelService;
using StateMachineService;
using System;
using UniRx;
using Game.Utils;
using UnityEngine;

namespace Game.Units
{
    [Obsolete]
    public abstract class UnitEntityInitState : State
    {
        protected readonly UnitEntity entity;
        protected readonly EntityStorage entityStorage;

        private readonly RobotView.Factory _factory;
        private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();
        private readonly IModelStorage _modelStorage;

        public UnitEntityInitState(UnitEntity entity,
            EntityStorage entityStorage,
            RobotView.Factory factory,
            IModelStorage modelStorage)
        {
            this.entity = entity;
            this.entityStorage = entityStorage;
            _factory = factory;
            _modelStorage = modelStorage;
        }

        public override void Enter(params object[] args)
        {
            // Clearing on entry disposes anything left over from an earlier entry.
            _compositeDisposable.Clear();

            var modelId = entity.Stats.Get<string>(UnitEntity.ModelKey).Value;
            var unitModel = _modelStorage.GetItem<UnitModel>(modelId);
            var position = entity.Stats.Get<Vector3>(UnitEntity.PositionKey).Value;
            var viewProtocol = new UnitViewProtocol();
            // The Vector3 position is converted implicitly to Vector2, which drops z. For example,
            // (4, 1, 7) becomes (4, 1).
            viewProtocol.Position = new ReactiveProperty<Vector2>(position);
            viewProtocol.Dispose = new ReactiveCommand();
            entity.Stats.Set(UnitEntity.ViewKey, viewProtocol);
        }

        public override void Exit()
        {
            _compositeDisposable.Clear();
        }
    }

    /// <summary>
    /// Obsolete container that pairs a reactive position with a dispose command for a unit view.
    /// </summary>
    [Obsolete]
    public class UnitViewProtocol
    {
        public ReactiveCommand Dispose;
        public ReactiveProperty<Vector2> Position;
    }
}
