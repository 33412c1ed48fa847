using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Systems
{
    /// <summary>
    /// Система, управляющая вызовом обновления стейт-машин структур.
    /// </summary>
    public class StructureStatesUpdateSystem : UpdateTickSystem
    {
        private readonly EntityService.EntityStorage _entityStorage;
        private EntitiesList<IStructureTickReceiver> _receivers;
        private bool _isAnyReceiverExists = false;

        /// <summary>
        /// Конструктор системы.
        /// </summary>
        /// <param name="tickableManager"> Диспетчер тиков. </param>
        /// <param name="entityStorage"> Хранилище сущностей. </param>
        public StructureStatesUpdateSystem(
            TickableManager tickableManager,
            EntityService.EntityStorage entityStorage) : base(tickableManager)
        {
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// Выполняет инициализацию системы. 
        /// Извлекает необходимые сущности из хранилища и подписка на изменения.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // The receiver list is resolved once in Init; Tick needs Init to have run first.
            _receivers = _entityStorage.GetSingleByType<EntitiesList<IStructureTickReceiver>>();
            // Cached flag lets Tick skip enumeration entirely while the list is empty.
            _receivers.IsNotEmptyProperty
                .Subscribe(x => _isAnyReceiverExists = x)
                .AddTo(CompositeDisposable);
        }

        /// <summary>
        /// Вызывает метод обновления у всех получателей тиков.
        /// </summary>
        public override void Tick()
        {
            if (!_isAnyReceiverExists)
            {
                return;
            }

            // Every receiver gets the same frame delta within one tick.
            var deltaTime = Time.deltaTime;
            foreach (var receiver in _receivers)
            {
                receiver.Update(deltaTime);
            }
        }
    }
}
