using System.Collections.Generic;
using EntityService;
using UniRx;
using Zenject;

namespace Game.Systems
{
    /// <summary>
    /// Система для отслеживания и обновления количества ресурсов.
    /// </summary>
    public class ResourcesCountUpdateSystem : UpdateTickSystem
    {
        private readonly EntityStorage _entityStorage;
        private EntitiesList<ITrackingStorage> _storages;
        private SessionDataContainer _sessionData;
        /// <summary>
        /// Change subscriptions keyed by storage Guid, so a removed storage's subscription can be
        /// found and released.
        /// </summary>
        private readonly Dictionary<System.Guid, System.IDisposable> _storageSubscriptions = new();
        private bool _updateRequired = false;

        /// <summary>
        /// Конструктор системы.
        /// </summary>
        /// <param name="tickableManager"> Диспетчер тиков. </param>
        /// <param name="entityStorage"> Хранилище сущностей. </param>
        public ResourcesCountUpdateSystem(TickableManager tickableManager, EntityStorage entityStorage) : base(tickableManager)
        {
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// Выполняет инициализацию системы.
        /// Получает необходимые сущности из хранилища.
        /// </summary>
        public override void Init()
        {
            base.Init();
            _storages = _entityStorage.GetSingleByType<EntitiesList<ITrackingStorage>>();
            _sessionData = _entityStorage.GetSingleByType<SessionDataContainer>();

            _storages.OnElementAdded.Subscribe(OnStorageAdded).AddTo(CompositeDisposable);
            _storages.OnElementRemoved.Subscribe(OnStorageRemoved).AddTo(CompositeDisposable);

            // Storages already in the list when Init runs are subscribed here as well as those
            // added later.
            if (_storages.IsNotEmpty)
            {
                foreach (var storage in _storages)
                    OnStorageAdded(storage);
            }
        }

        /// <summary>
        /// Обработчик прохождения кадра. 
        /// Обновляет словарь в сессионной информации в случае если требуется его обновление.
        /// </summary>
        public override void Tick()
        {
            if (!_updateRequired)
            {
                return;
            }

            // Cleared before the rebuild, so changes reported during later frames schedule a fresh
            // pass.
            _updateRequired = false;

            // Totals are rebuilt from scratch rather than adjusted; for example A {wood:3} and B
            // {wood:2, stone:1} give {wood:5, stone:1}.
            var newResources = new Dictionary<string, int>();

            if (_storages.IsNotEmpty)
            {
                foreach (var storage in _storages)
                {
                    var content = storage.GetContent();
                    // A storage with null or empty content adds nothing.
                    if (content == null || content.Count == 0)
                        continue;

                    foreach (var resource in content)
                    {
                        if (!newResources.TryGetValue(resource.Key, out int existing))
                            existing = 0;

                        newResources[resource.Key] = existing + resource.Value;
                    }
                }
            }

            _sessionData.SetResourceVolumes(newResources);
        }

        /// <summary>
        /// Добавляет подписку на событие изменения ресурсов.
        /// </summary>
        /// <param name="storage"> Кеширующее хранилище. </param>
        private void OnStorageAdded(ITrackingStorage storage)
        {
            var command = storage.OnResourceCountChangedCommand;
            // A storage without a change command is never subscribed and does not trigger a
            // recount by itself.
            if (command == null)
                return;

            _storageSubscriptions[storage.Guid] = command
                .Subscribe(_ => _updateRequired = true);
            // What the storage already holds is counted on the next tick.
            _updateRequired = true;
        }


        /// <summary>
        /// Удаляет подписку на событие изменения ресурсов.
        /// </summary>
        /// <param name="storage"> Кеширующее хранилище. </param>
        private void OnStorageRemoved(ITrackingStorage storage)
        {
            if (_storageSubscriptions.TryGetValue(storage.Guid, out var subscription))
            {
                subscription.Dispose();
                _storageSubscriptions.Remove(storage.Guid);
            }

            // Set even when no subscription existed, so the removed storage's amounts drop out of
            // the totals.
            _updateRequired = true;
        }


        /// <summary>
        /// Освобождает все ссылки.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            
            // Per-storage subscriptions are not in the base disposable and are released separately
            // here.
            foreach (var subscription in _storageSubscriptions.Values)
            {
                subscription.Dispose();
            }

            _storageSubscriptions.Clear();
        }
    }
}
