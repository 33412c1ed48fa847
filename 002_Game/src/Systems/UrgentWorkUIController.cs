/*
 * Keeps one urgent-work button interactor per group of structures under construction or repair. A
 * structure state message creates a group when a structure enters Constructing or Repairing, and
 * any other state is handled like demolition. Chained constructions are grouped and shown as one
 * button once the last link reports. Every structure in a group maps to one shared
 * InteractorWrapper, so removing one member either retargets the button to another member or
 * disposes it when no usable member is left.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Game.Structures.UI;
using Services;
using UniRx;
using Zenject;

namespace Game.Systems
{
    /// <summary>
    /// Shared record for a button and the structures it stands for; CurrentTarget is the member the
    /// interactor currently points at.
    /// </summary>
    public class InteractorWrapper
    {
        public UIUrgentWorkButtonInteractor Interactor;
        public HashSet<StructureEntity> Structures;
        public StructureEntity CurrentTarget;
    }

    public class UrgentWorkUIController : SystemBase
    {
        public string Guid => "UrgentWorkUIController";

        private readonly EntityService.EntityStorage _entityStorage;
        private readonly IInstantiator _instantiator;
        private readonly ISpriteAssetManager _spriteAssetManager;

        private readonly Dictionary<StructureEntity, InteractorWrapper> _structureMap = new();

        public UrgentWorkUIController(
            EntityService.EntityStorage entityStorage,
            IInstantiator instantiator,
            ISpriteAssetManager spriteAssetManager)
        {
            _entityStorage = entityStorage;
            _instantiator = instantiator;
            _spriteAssetManager = spriteAssetManager;
        }

        public override void Init()
        {
            MessageBroker.Default.Receive<StructureStateChangedMessage>()
                .Subscribe(OnStructureStateChanged)
                .AddTo(CompositeDisposable);

            MessageBroker.Default.Receive<DemolishStructureMessage>()
                .Subscribe(msg => HandleStructureRemoved(msg.StructureEntity))
                .AddTo(CompositeDisposable);
        }

        private void OnStructureStateChanged(StructureStateChangedMessage msg)
        {
            // Non-modular structures never get a button.
            if (msg.StructureEntity is not ModularStructure modularStructure) return;

            var state = msg.StructureStateId;

            // Leaving construction or repair takes the structure out of its group the same way
            // demolition does.
            if (state != ModularStructureStateId.Constructing && state != ModularStructureStateId.Repairing)
            {
                HandleStructureRemoved(modularStructure);
                return;
            }

            // Structures already tracked are ignored, so a change between Constructing and
            // Repairing does not add a second button.
            if (_structureMap.ContainsKey(modularStructure)) return;

            if (state == ModularStructureStateId.Constructing && modularStructure.IsChained)
            {
                var chainEntity = _entityStorage.GetSingleByType<ChainConstructionEntity>();

                // Обрабатываем цепочку только в момент, когда текущая стройка - последняя в цепочке.
                int index = chainEntity.StructureEntities.IndexOf(modularStructure);
                // Example: for chain [A, B, C], the events for A and B find index 0 and 1 against
                // 2 and do nothing, while C's event groups all three. An empty chain gives -1 on
                // both sides, and the empty copy then makes CreateInteractor return without a
                // button.
                if (index == chainEntity.Count - 1)
                {
                    var structures = new HashSet<StructureEntity>(chainEntity.StructureEntities);
                    // The chain is copied before clearing, so the group keeps its members while
                    // the chain entity starts empty for the next chain.
                    chainEntity.StructureEntities.Clear();
                    CreateInteractor(structures);
                }
            }
            else
            {
                var structures = new HashSet<StructureEntity>() { modularStructure };
                CreateInteractor(structures);
            }
        }

        private void CreateInteractor(HashSet<StructureEntity> structures)
        {
            // HashSet order is unspecified, so the target is whichever non-null member enumerates
            // first; a set with no non-null member makes no button.
            var validTarget = structures.FirstOrDefault(s => s != null);
            if (validTarget == null) return;

            var sprite = _spriteAssetManager.GetSprite("structure_construction_state");

            // The same set instance the wrapper keeps is passed to the interactor as a constructor
            // argument, together with the sprite.
            var interactor = _instantiator.Instantiate<UIUrgentWorkButtonInteractor>(new object[] { structures, sprite });
            interactor.Init();

            var wrapper = new InteractorWrapper
            {
                Interactor = interactor,
                Structures = structures,
                CurrentTarget = validTarget
            };

            // Each member points at the one wrapper, so a lookup by any member finds the whole
            // group.
            foreach (var s in structures) _structureMap[s] = wrapper;
        }

        private void HandleStructureRemoved(StructureEntity structure)
        {
            if (!_structureMap.TryGetValue(structure, out var wrapper)) return;

            // Only the removed member leaves the group; the button stays as long as its target is
            // another member.
            wrapper.Structures.Remove(structure);
            _structureMap.Remove(structure);

            // Если удаляемая структура является текущей целью иконки, обновляем иконку или удаляем её
            if (wrapper.CurrentTarget == structure)
            {
                // The new target must be non-null and still have a Transform.
                var newTarget = wrapper.Structures.FirstOrDefault(s => s != null && s.Transform != null);
                
                if (newTarget != null)
                {
                    wrapper.CurrentTarget = newTarget;
                    wrapper.Interactor.UpdateTarget(newTarget);
                    
                    // ВАЖНО: Переназначаем ссылки для всех структур в пачке на новую цель
                    foreach (var s in wrapper.Structures) _structureMap[s] = wrapper;
                }
                else
                {
                    // No usable member is left, so the button is disposed.
                    DisposeWrapper(wrapper);
                }
            }
        }

        /// <summary>
        /// Disposes the button and removes every remaining member and the last target from the map.
        /// </summary>
        private void DisposeWrapper(InteractorWrapper wrapper)
        {
            wrapper.Interactor.Dispose();
            foreach (var s in wrapper.Structures)
                _structureMap.Remove(s);
            _structureMap.Remove(wrapper.CurrentTarget);
        }

        public override void Dispose()
        {
            base.Dispose();
            foreach (var wrapper in _structureMap.Values)
            {
                wrapper.Interactor.Dispose();
            }
            _structureMap.Clear();
        }
    }
}
